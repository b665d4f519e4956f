namespace Dragon
{
	//feature - dragons enemies
	public class EvilDragonInfo
	{
		/// <summary>
		/// Active is rewritten from the collected-sticker mask each time it changes.
		/// </summary>
		public Dragon.Element Element;
		public int View;
		public bool Active;
		
		public EvilDragonInfo(){}
	}
	//end feature - dragons enemies
}
