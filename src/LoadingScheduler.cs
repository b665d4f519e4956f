/*
 * Spreads downloads over the graph servers from AppConfig and queues resources that wait for a
 * turn. CreateSlot picks a server for a URL, stores the choice per asset path in PlayerPrefs so
 * the same asset goes back to the same server, and raises that server's load count. DestroySlot
 * lowers the count again. CanLoad compares the summed counts with three downloads per server.
 * Slots are built on the first CreateSlot call.
 */
using System.Collections.Generic;
using UnityEngine;

internal class LoadingScheduler
{
	private AppConfig cfg;
	private ILogger logger;
	
	public LoadingScheduler(AppConfig cfg, ILogger logger)
	{
		this.cfg = cfg;
		this.logger = logger;
	}
	
	private void ReadGraphServers()
	{
		if (cfg == null)
			return;

		for (int i = 0; i < cfg.GraphServers.Count; ++i) {
			slots.Add(new SlotDesc {
			    graphServer = cfg.GraphServers[i],
			    loadCount = 0,
			    slotId = i
			});
		}
	}

	public LoadingSlot CreateSlot(string url)
	{
		if (slots.Count == 0)
			ReadGraphServers();

        // With no configured servers the URL is returned as given, with slot 0, and no count is
        // kept.
        if (slots.Count == 0) {
    		return new LoadingSlot {
    		    url = url,
    		    slotId = 0
    		};
        }

		var ret = new LoadingSlot {};

		//select graph server from url and prefs
		string urlPath = url.Substring(url.IndexOf("/StreamingAssets/"));
		SlotDesc desc = null;
		int queryIndexBegin = urlPath.IndexOf("?");
		int assetsBegin = "/StreamingAssets/".Length;
		string keyPath = urlPath.Substring(assetsBegin, (queryIndexBegin > 0 ? queryIndexBegin : urlPath.Length) - assetsBegin);

		if (PlayerPrefs.HasKey(keyPath)) {
			int serverId = PlayerPrefs.GetInt(keyPath);

			desc = FindSlot(serverId);
			// A stored id matching no current slot falls back to the least-loaded server, and the
			// stored preference is not rewritten.
			if (desc == null) {
				if (logger != null)
					logger.Send("Slot not found. Key path " + keyPath + ", Pref Index = " + serverId);
				desc = GetFreeServer();
			}
			ret.slotId = desc.slotId;
				
			if (logger != null)
				logger.Send("Get graph server " + desc.graphServer + " for " + keyPath, ErrorLevel.trace);
			
		} else {
			desc = GetFreeServer();
			ret.slotId = desc.slotId;
			
			PlayerPrefs.SetInt(keyPath, ret.slotId);
			if (logger != null)
				logger.Send("Save graph server " + desc.graphServer + " for " + keyPath, ErrorLevel.trace);
		}

		// The chosen server string replaces everything before /StreamingAssets/.
		ret.url = desc.graphServer + urlPath;
        ++desc.loadCount;
		
		if (logger != null)
	        logger.Send("Create loading slot: slotId = " + desc.slotId + ", graph server = " + desc.graphServer + ", load count = " + desc.loadCount, ErrorLevel.trace);
				
		return ret;
	}

	public void DestroySlot(LoadingSlot? slot)
	{
		if (slot.HasValue) {
			var desc = FindSlot(slot.Value.slotId);
			if (desc != null) {
				// Clamped so that an extra DestroySlot cannot push the count below zero.
				desc.loadCount = Mathf.Max(0, desc.loadCount-1);
				if (logger != null)
					logger.Send("Destroy slot: slotId = " + desc.slotId + ", load count = " + desc.loadCount, ErrorLevel.trace);
			}
		}
	}
	
	private SlotDesc GetFreeServer()
	{
		// Ties go to the lowest index, because only a strictly smaller count replaces the pick;
		// counts 1,0,0 pick slot 1.
		int index = 0;
		int minLoad = int.MaxValue;

		for (int i = 0; i < slots.Count; ++i) {
			var desc = slots[i];
			if (desc.loadCount < minLoad) {
				minLoad = desc.loadCount;
				index = i;
			}
		}
		
		return slots[index];
	}
	
	private SlotDesc FindSlot(int id)
	{
		for (int i = 0; i < slots.Count; ++i) {
			var desc = slots[i];
			if (desc.slotId == id)
				return desc;
		}
		
		return null;
	}
	
	public bool CanLoad
	{
		get
		{
			if (slots.Count == 0)
				return true;

			int loadingsCount = 0;
			// Example: two servers allow six loads in total, however they are spread.
			int maxLoadingsCount = MAX_DOWNLOADS_PER_SERVER * slots.Count;
			
			for (int i = 0; i < slots.Count; ++i)
				loadingsCount += slots[i].loadCount;
			
			return loadingsCount < maxLoadingsCount;
		}
	}

	public void Enqueue(IBaseResource r)
	{
		waitQueue.Enqueue(r);
	}

	public IBaseResource Dequeue()
	{
		if (waitQueue.Count > 0)
			return waitQueue.Dequeue();
		return null;
	}
	
	private const int MAX_DOWNLOADS_PER_SERVER = 3;
	
	private class SlotDesc
	{
		public string graphServer;
		public int loadCount;
		public int slotId;
	}
	
	private List<SlotDesc> slots = new List<SlotDesc>();
	private Queue<IBaseResource> waitQueue = new Queue<IBaseResource>();
}
