using System.Collections.Generic;
using System.Collections;

public class PrizeData
{
    public PrizeData(TournamentsPrizeType type, int count)
    {
        Type = type;
        Count = count;
    }

    public TournamentsPrizeType Type { get; private set; }

    public int Count { get; private set; }
}

public class CupPrizeData
{
    public CupPrizeData(int min, int max, List<PrizeData> prizes)
    {
        MinPlace = min;
        MaxPlace = max;
        // The list is stored as given, not copied.
        Prizes = prizes;
    }

    /// <summary>
    /// Номер минимального места в данном призе
    /// </summary>
    public int MinPlace { get; private set; }

    /// <summary>
    /// Номер максималонго места в данном призе
    /// </summary>
    public int MaxPlace { get; private set; }

    public List<PrizeData> Prizes { get; private set; }
}

/// <summary>
/// Данные по призам за места в турнире.
/// </summary>
public class TournamentsPrizesData
{
    public TournamentsPrizesData(Hashtable data)
    {
        // A null table leaves CupPrizes null rather than empty, so readers must check it before
        // use.
        if (data == null) return;

        // Cups are added in gold, silver, bronze order, but absent keys are skipped, so a list
        // index does not always mean the same cup.
        CupPrizes = new List<CupPrizeData>(3);

        //Золотые призы
        if (data.ContainsKey("gold"))
            CupPrizes.Add(this.MakeCupPrizeData(data["gold"] as Hashtable));

        //Серебряные призы
        if (data.ContainsKey("silver"))
            CupPrizes.Add(this.MakeCupPrizeData(data["silver"] as Hashtable));

        //Бронзовые призы
        if (data.ContainsKey("bronze"))
            CupPrizes.Add(this.MakeCupPrizeData(data["bronze"] as Hashtable));
    }

    public List<CupPrizeData> CupPrizes { get; private set; }

    /// <summary>
    /// Создать даные по призу для кубка в зависимости от места.
    /// </summary>
    private CupPrizeData MakeCupPrizeData(Hashtable data)
    {
        // A cup value that is not a Hashtable yields a null entry in CupPrizes.
        if (data == null) return null;

        // Missing place bounds default to 0.
        int min = data.TryGet("minPlace", 0);
        int max = data.TryGet("maxPlace", 0);

        List<PrizeData> prizes = new List<PrizeData>();

        // Without a "prizes" key the cup keeps an empty list, never null.
        if (data.ContainsKey("prizes"))
            prizes = this.MakePrizesData(data["prizes"] as ArrayList);

        return new CupPrizeData(min, max, prizes);
    }

    /// <summary>
    /// Создать данные по конкретному призу
    /// </summary>
    private List<PrizeData> MakePrizesData(ArrayList data)
    {
        List<PrizeData> prizes = new List<PrizeData>();

        for (int i = 0; i < data.Count; ++i)
        {
            var item = data[i] as Hashtable;
            // Entries that are not Hashtables are dropped silently.
            if (item == null) continue;

            int count = item.TryGet("count", 0);
            // A missing "type" becomes the enum member whose value is 0.
            TournamentsPrizeType type = (TournamentsPrizeType)item.TryGet("type", 0);

            prizes.Add(new PrizeData(type, count));
        }

        return prizes;
    }
}
