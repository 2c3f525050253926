using TorveLix.Perudo.PerudoServices;
using quarefen.VSS;
using System;
using System.Collections.Generic;
using UnityEngine;

public class LogBook: ListModel<LogEntry>
{
	/// <summary>
	/// Raised when the map index or the last read log changes.
	/// </summary>
	public event Action OnReadCountChange;
	public event Action OnMapIndexChanged;

	ProfileService profileService;

	public LogBook()
	{
		profileService = Services.Instance.GetService<ProfileService>();
		// Each login builds a new profile: its events are followed from then on, and its counts told.
		profileService.OnLogin += () =>
		{
			FollowProfile();
			OnMapIndexChanged?.Invoke();
			OnReadCountChange?.Invoke();
		};
		FollowProfile();
	}

	void FollowProfile()
	{
		// A map change also raises OnReadCountChange, since the read count is shown relative to
		// the map.
		profileService.Profile.OnMapIndexChanged += () =>
		{
			OnMapIndexChanged?.Invoke();
			OnReadCountChange?.Invoke();
		};

		profileService.Profile.OnLastLogReadChanged += () =>
		{
			OnReadCountChange?.Invoke();
		};
	}

	public int MapIndex
	{
		get => profileService.Profile.MapIndex;
	}

	public int LastReadIndex
	{
		get => profileService.Profile.LastLogRead;
		set => profileService.Profile.LastLogRead = (value);
	}

	/// <summary>
	/// The entries reached on the map: ids up to the map index.
	/// </summary>
	public List<LogEntry> UnlockedEntries => FindAll(entry => entry.id <= MapIndex);

	/// <summary>
	/// Reached entries that come after the last read one.
	/// </summary>
	public int UnreadCount => UnlockedEntries.FindAll(entry => entry.id > LastReadIndex).Count;
}

public class LogBookService : Service<LogBookServiceData>
{
	ProfileService profileService;
	LogBook logBook;
	int advancement = 30;
	int readAdvancement = 22;

	public LogBookService():base()
	{
	}

	public LogBook LogBook { get => logBook; }

	protected override void DoInit()
	{
		logBook = new LogBook();

		if (data.useMockupData)
		{
			AddMockupData();
		}
	}

	void AddMockupData()
	{
		// Mockup entries get ids 0..n-1, and the lorem entries continue from n, so ids are unique
		// and sequential.
		int id = 0;
		foreach (var log in data.mockupLogBook)
		{
			log.id = id++;
			logBook.Add(log);

		}

		for (int i = 0; i < data.mockupLipsumCount; i++)
		{
			logBook.Add(LipsumLogEntry(id++));
		}
	}

	protected LogEntry LipsumLogEntry(int id)
	{
		LogEntry le = new LogEntry();
		le.id = id;
		// Ids 0 to 16 go to Wreck and higher ids to Forest. For example, with 10 mockup entries,
		// lorem ids 10 to 16 are Wreck.
		le.zone = id <= 16? Zone.Wreck: Zone.Forest;
		le.title = "Random LogEntry #" + id;
		le.date = "April 1st";
		le.description = "Lorem ipsum \n dolor sit amet, consectetur adipiscing elit.";
		return le;
	}
}

[CreateAssetMenu(menuName = "Perudo/Services/LogBook Data")]
public class LogBookServiceData: ServiceData
{
	[Range(0, 100)]
	public int mockupLipsumCount = 0;

	[SubjectNerd.Utilities.Reorderable]
	public List<LogEntry> mockupLogBook;
	[Header("Mockup data")]
	public bool useMockupData = true;
}
