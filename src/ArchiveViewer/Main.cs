/*
 * Holds the shared state of the archive viewer and the worker threads that turn a loaded archive
 * into chart series, cursor readings and search results. The Parse* methods validate packets with
 * GetCRC and decode their fields with GetFloat and GetString. DrawEventThread draws the first
 * range and then loops: other threads write newXMin/newXMax/newYMin/newYMax or selections under
 * lockChartArchiveParametrs and set one of its ManualResetEvents, and it rebuilds series through
 * Proccessing and redraws. RefreshCursorThread and the Find* threads are one-shot workers that
 * read the same archive and hand results to the forms through BeginInvoke. Each of these workers
 * resets its *Close event on entry and sets it on exit, and StopAllThread waits on those events
 * after raising allThreadExit.
 */
using System;

namespace ArchiveViewer
{
	/// <summary>
	/// All members are static, so every thread sees a single copy of each field; the lock objects
	/// below guard groups of these fields wherever the code here takes them.
	/// </summary>
	public static class Main
	{
		#region Variables

		#region Объявление классов

		/// <summary>
		/// The loaded archive. DateTime holds one timestamp per sample, and each
		/// ChannelStructs[c].Value, Status and SetpointValue array uses the same sample index. The
		/// scans in this class stop at the first timestamp past a range, so DateTime must be in
		/// ascending order.
		/// </summary>
		public static ArchiveStruct archiveStruct;

		/// <summary>
		/// Settings; the print branch of DrawEventThread copies the whole struct under
		/// lockApplicationSetting before using it.
		/// </summary>
		public static ApplicationSettingStruct applicationSettingStruct;

		/// <summary>
		/// Search inputs and the last result, shared by the Find* threads under lockFindParametrs.
		/// The stored result offsets are where a repeated search resumes.
		/// </summary>
		public static FindParametrsStruct findParametrsStruct;

		#endregion

		#region Объявление переменных

		/// <summary>
		/// Times of the two chart cursors, read and written under lockChartArchiveParametrs. In the
		/// uncompressed view RefreshCursorThread overwrites both with the times of the samples they
		/// snapped to.
		/// </summary>
		public static DateTime[] cursorDateTimePosition = null;

		// переменные для управления графиком
		public static DateTime newXMin;
		/// <summary>
		/// The new* values are requests. Another thread writes them under lockChartArchiveParametrs
		/// and then sets zoomEvent, xscrollEvent or yscrollEvent, and DrawEventThread copies them
		/// into the current* fields when it applies them.
		/// </summary>
		public static DateTime newXMax;
		/// <summary>
		/// The current* values describe the range drawn last. The Y bounds are on the 0..1 scale of
		/// the series that Proccessing produces, not in channel units.
		/// </summary>
		public static DateTime currentXMin;
		public static DateTime currentXMax;
		public static float newYMin;
		public static float newYMax;
		public static float currentYMin;
		public static float currentYMax;
		/// <summary>
		/// The scroll step is a tenth of the visible width, so a 600 s view scrolls by 60 s.
		/// scrollStepValue starts at 0.1, and after each zoom it becomes a tenth of the visible Y
		/// range.
		/// </summary>
		public static int scrollStepSeconds;
		public static float scrollStepValue;

		// переменные для отрисовки
		public static byte normalizationFlag;
		/// <summary>
		/// 1 when one chart column covers more seconds than the archive Interval, so Proccessing
		/// must bucket the samples; 0 when every sample can be drawn.
		/// </summary>
		public static byte compressFlag;
		/// <summary>
		/// Seconds of archive per chart column, computed as ceil(view seconds /
		/// Graph.CHARTAREA_MIN_WIDTH). It is also the bucket size in Proccessing and the width of
		/// the cursor window in the first CursorValue overload.
		/// </summary>
		public static int archiveSecondsInInterval;
		/// <summary>
		/// Archive indices of the first and last sample inside the current view, as returned by
		/// Proccessing. They are -1 and 0 when the view holds no sample.
		/// </summary>
		public static int currentStartIndex;
		public static int currentStopIndex;

		// кэшированные переменные
		public static byte[] channelEnabled;
		/// <summary>
		/// channelEnabled and setpointEnabled have 24 slots indexed by a channel's ChannelNumber,
		/// not by its position in ChannelStructs. setpointEnabled holds four flags per slot.
		/// </summary>
		public static byte[][] setpointEnabled;
		/// <summary>
		/// Position in ChannelStructs of the channel passed to Graph as activeChannelIndex.
		/// archiveFlagIndex is passed as activeFlagIndex; it starts at 0 when the archive has any
		/// flag with code 1..4 and at -1 otherwise.
		/// </summary>
		public static byte archiveChannelIndex;
		public static int archiveFlagIndex;

		// реквизиты курсоров
		public static ChannelCursorData[] cursorData;
		/// <summary>
		/// Per-cursor readings and the statistics between the cursors, replaced by
		/// RefreshCursorThread under lockCursorData.
		/// </summary>
		public static CursorIntervalData cursorIntervalData;

		/// <summary>
		/// View mode copied into DrawArchiveStruct on every redraw under lockArchiveMode.
		/// DrawEventThread sets it to 0 when it starts.
		/// </summary>
		public static byte archiveMode;

		/// <summary>
		/// Mode passed to the aggregating CursorValue overload: 0 and 1 take the extreme-value
		/// branch, and any other value averages the samples in the window.
		/// </summary>
		public static byte cursorMode = 0;
		#endregion

		#region Объявление буферов протоколов

		/// <summary>
		/// 256-entry lookup table that GetCRC indexes with one byte per step. The checksums stored
		/// in packets match only while the table is left exactly as it is.
		/// </summary>
		private static uint[] bufferCRC = {0, 49600, 33217, 16385, 451, 49155, 32770, 16834, 454, 49158, 32775, 16839, 5, 49605, 33220, 16388,
                                             460, 49164, 32781, 16845, 15, 49615, 33230, 16398, 10, 49610, 33227, 16395, 457, 49161, 32776, 16840,
                                             472, 49176, 32793, 16857, 27, 49627, 33242, 16410, 30, 49630, 33247, 16415, 477, 49181, 32796, 16860,
                                             20, 49620, 33237, 16405, 471, 49175, 32790, 16854, 466, 49170, 32787, 16851, 17, 49617, 33232, 16400,
                                             496, 49200, 32817, 16881, 51, 49651, 33266, 16434, 54, 49654, 33271, 16439, 501, 49205, 32820, 16884,
                                             60, 49660, 33277, 16445, 511, 49215, 32830, 16894, 506, 49210, 32827, 16891, 57, 49657, 33272, 16440,
                                             40, 49640, 33257, 16425, 491, 49195, 32810, 16874, 494, 49198, 32815, 16879, 45, 49645, 33260, 16428,
                                             484, 49188, 32805, 16869, 39, 49639, 33254, 16422, 34, 49634, 33251, 16419, 481, 49185, 32800, 16864,
                                             416, 49248, 32865, 16801, 99, 49571, 33186, 16482, 102, 49574, 33191, 16487, 421, 49253, 32868, 16804,
                                             108, 49580, 33197, 16493, 431, 49263, 32878, 16814, 426, 49258, 32875, 16811, 105, 49577, 33192, 16488,
                                             120, 49592, 33209, 16505, 443, 49275, 32890, 16826, 446, 49278, 32895, 16831, 125, 49597, 33212, 16508,
                                             436, 49268, 32885, 16821, 119, 49591, 33206, 16502, 114, 49586, 33203, 16499, 433, 49265, 32880, 16816,
                                             80, 49552, 33169, 16465, 403, 49235, 32850, 16786, 406, 49238, 32855, 16791, 85, 49557, 33172, 16468,
                                             412, 49244, 32861, 16797, 95, 49567, 33182, 16478, 90, 49562, 33179, 16475, 409, 49241, 32856, 16792,
                                             392, 49224, 32841, 16777, 75, 49547, 33162, 16458, 78, 49550, 33167, 16463, 397, 49229, 32844, 16780,
                                             68, 49540, 33157, 16453, 391, 49223, 32838, 16774, 386, 49218, 32835, 16771, 65, 49537, 33152, 16448};

		#endregion

		#region Объявление мьютексов

		/// <summary>
		/// Each object guards the group of fields its name refers to. Where a thread needs two
		/// groups, the code here takes the locks one after the other rather than nested.
		/// </summary>
		public static object lockApplicationSetting = new object();
		public static object lockArchive = new object();
		public static object lockChartArchiveParametrs = new object();
		public static object lockZoomHistoryList = new object();
		public static object lockCursorData = new object();
		public static object lockArchiveMode = new object();
		public static object lockFindParametrs = new object();

		#endregion

		#region Объявление событий

		/// <summary>
		/// All of these are ManualResetEvents, so a set event stays set until Reset is called. Each
		/// handler in DrawEventThread resets its event before working, so a request made during a
		/// redraw stays set and is handled on the next pass.
		/// </summary>
		public static System.Threading.ManualResetEvent allThreadExit = new System.Threading.ManualResetEvent(false);
		public static System.Threading.ManualResetEvent zoomEvent = new System.Threading.ManualResetEvent(false);
		public static System.Threading.ManualResetEvent xscrollEvent = new System.Threading.ManualResetEvent(false);
		public static System.Threading.ManualResetEvent yscrollEvent = new System.Threading.ManualResetEvent(false);
		public static System.Threading.ManualResetEvent refreshChannelEvent = new System.Threading.ManualResetEvent(false);
		public static System.Threading.ManualResetEvent refreshFlagEvent = new System.Threading.ManualResetEvent(false);
		/// <summary>
		/// The *Close events start set, meaning no such thread is running, so StopAllThread does
		/// not wait on a thread that was never started. Each worker resets its event on entry and
		/// sets it when it leaves.
		/// </summary>
		public static System.Threading.ManualResetEvent drawEventThreadClose = new System.Threading.ManualResetEvent(true);
		/// <summary>
		/// Ends DrawEventThread alone, while allThreadExit asks every worker to stop.
		/// </summary>
		public static System.Threading.ManualResetEvent drawEventThreadExit = new System.Threading.ManualResetEvent(false);
		public static System.Threading.ManualResetEvent refreshCursorThreadClose = new System.Threading.ManualResetEvent(true);
		public static System.Threading.ManualResetEvent printEvent = new System.Threading.ManualResetEvent(false);
		public static System.Threading.ManualResetEvent refreshEvent = new System.Threading.ManualResetEvent(false);
		public static System.Threading.ManualResetEvent applicationIsRun = new System.Threading.ManualResetEvent(false);
		public static System.Threading.ManualResetEvent findThreadClose = new System.Threading.ManualResetEvent(true);
		/// <summary>
		/// Cancels a running Find* thread. Most of their scan loops poll it between samples with a
		/// zero timeout; when it is set they close the wait screen and exit.
		/// </summary>
		public static System.Threading.ManualResetEvent findThreadExit = new System.Threading.ManualResetEvent(false);
		#endregion
		#endregion
		#region Пользовательские типы данных

		/// <summary>
		/// Interval is the nominal spacing between samples in seconds. A longer gap is drawn as a
		/// break in the line, and Interval also limits how far a cursor or a date search may snap
		/// to a sample.
		/// </summary>
		public struct ArchiveStruct
		{
			public int SerialNumber;
			public byte Interval;
			public byte ChannelCount;
			/// <summary>
			/// Flag events with their time and code. Proccessing copies the ones inside the view
			/// range into flagSeries.
			/// </summary>
			public StartStopFlagStruct[] StartStopFlagStructs;
			public ChannelStruct[] ChannelStructs;
			public DateTime[] DateTime;

			public int PacketDataCount;
			public int PacketSettingCount;
			public int PacketSetPointCount;
			public string FileName;
			public string FilePath;
		}

		public struct StartStopFlagStruct
		{
			public byte Code;
			public DateTime DateTime;
			public int Index;
		}

		/// <summary>
		/// Min and Max set the normalization (Value - Min) / (Max - Min) used by Proccessing, so a
		/// sample at Min plots at 0 and one at Max plots at 1. Status is per sample. The cursor and
		/// value-search code accept only 0..2 as readings, the cursor text labels 3 and 4 "обрыв"
		/// and "потеря связи", and the chart draws 3 and 4 as gaps.
		/// </summary>
		public struct ChannelStruct
		{
			public byte TypePD;
			public float Min;
			public float Max;
			public float[] SetpointLimits;
			/// <summary>
			/// Four flags, one per setpoint. DrawEventThread copies them into
			/// setpointEnabled[ChannelNumber].
			/// </summary>
			public byte[] SetpointEnabled;
			public string ValueName;
			public float[] Value;
			public byte[] Status;
			/// <summary>
			/// Per-sample bit mask with bits 0..3 for the four setpoints. FindEventThread tests it
			/// with 1 &lt;&lt; (Event - 4), and compressed drawing ORs together the masks of all
			/// samples in a bucket.
			/// </summary>
			public byte[] SetpointValue;
			public DateTime[][] IntervalDateTime;

			/// <summary>
			/// Channel number used as the index into the 24-slot arrays, so it must be below 24.
			/// </summary>
			public byte ChannelNumber;
		}

		/// <summary>
		/// Readings at one cursor, each array indexed like ChannelStructs. EmptyFlag 1 means Value
		/// is not to be shown, and Description may carry a short text such as "выключен" for a
		/// hidden channel.
		/// </summary>
		public struct ChannelCursorData
		{
			public float[] Value;
			public byte[] ChannelNumber;
			public string[] ValueName;
			public byte[] EmptyFlag;
			public string[] Description;
		}

		/// <summary>
		/// Statistics over the samples between the two cursors, per channel. A channel with no
		/// valid sample there gets 0 for Mean, Max and Min and EmptyFlag 1.
		/// </summary>
		public struct CursorIntervalData
		{
			public double[] Mean;
			public float[] Max;
			public float[] Min;
			public byte[] ChannelNumber;
			public byte[] EmptyFlag;
		}

		/// <summary>
		/// Thread argument for RefreshCursorThread: the cursor times to evaluate.
		/// </summary>
		public struct RefreshCursorStruct
		{
			public DateTime[] CursorDateTimePosition;
		}

		/// <summary>
		/// Thread argument for DrawEventThread: the first range to show.
		/// </summary>
		public struct DrawEventThreadStruct
		{
			public DateTime StartDateTime;
			public DateTime StopDateTime;
		}

		/// <summary>
		/// One zoom level. After DrawEventThread starts, entry 0 (when present) is the whole
		/// archive on the 0..1 Y scale, and horizontal scrolling moves the later entries along with
		/// the view.
		/// </summary>
		public struct ZoomHistoryStruct
		{
			public DateTime xMin;
			public DateTime xMax;
			public float yMin;
			public float yMax;
		}

		/// <summary>
		/// Decoded data packet: a timestamp plus a status, a value and a setpoint mask for each
		/// channel. ParseDataStruct sets PacketLength to 13 + 6 * ChannelCount.
		/// </summary>
		public struct PacketDataStruct
		{
			public byte Day;
			public byte Month;
			public byte Hour;
			public byte Minute;
			public byte Second;
			public int Year;
			public byte ChannelCount;

			public byte[] Status;
			public float[] Value;
			public byte[] SetPointFlag;

			public int PacketLength;
		}

		/// <summary>
		/// Decoded settings packet. ChannelEnabled has 24 slots indexed by channel number;
		/// ChannelParametrs has one entry per channel listed in the packet.
		/// </summary>
		public struct PacketSettingStruct
		{
			public int SerialNumber;
			public byte Interval;
			public byte ChannelCount;
			public byte[] ChannelEnabled;
			public byte StateFlag;

			public ChannelParametrStruct[] ChannelParametrs;

			public int PacketLength;
		}

		/// <summary>
		/// ValueName is the unit text read by GetString, cut at the first space.
		/// </summary>
		public struct ChannelParametrStruct
		{
			public byte TypePD;
			public float Min;
			public float Max;
			public string ValueName;
		}

		/// <summary>
		/// Decoded setpoint packet: four limit values and four enable flags for each listed
		/// channel.
		/// </summary>
		public struct PacketSetPointStruct
		{
			public byte ChannelCount;
			public byte[] ChannelEnabled;

			public float[][] SetPointValue;
			public byte[][] SetPointEnabled;

			public int PacketLength;
		}

		/// <summary>
		/// ScaleMode 0 prints the whole archive and any other value prints the current view.
		/// OrientationMode 0 prints in portrait and any other value in landscape.
		/// </summary>
		public struct ApplicationSettingStruct
		{
			public string CurrentPrinter;
			public byte OrientationMode;
			public byte ScaleMode;
			public byte FlagPrintEnabled;
			public byte MonochromeModeEnabled;
			public byte UserProtocolElementEnabled;
			public System.Collections.Generic.List<Print.UserProtocolElementStruct> UserProtocolElementList;
			public byte PositionHelpEnabled;
			public string UserProtocolElementDirectory;
			public System.Drawing.Color[] ChannelColor;
			public byte CursorMode;
			public string ArchiveDirectory;
			public string ExportCSVDirectory;
			public string ReportDirectory;
			public int FormWidth;
			public int FormHeight;
			public int SplitterDistance;
			public byte MaximizeFlag;
			public int MainFormLocationX;
			public int MainFormLocationY;
			public int CursorFormLocationX;
			public int CursorFormLocationY;
			public int PreviewFormLocationX;
			public int PreviewFormLocationY;
			public int PrintFormLocationX;
			public int PrintFormLocationY;
			public int PreviewPrintFormLocationX;
			public int PreviewPrintFormLocationY;
			public int UserElementsFormLocationX;
			public int UserElementsFormLocationY;
			public int FindFormLocationX;
			public int FindFormLocationY;
			public int PreviewPrintFormWidth;
			public int PreviewPrintFormHeight;
			public byte FindType;
			public byte FindValueDirect;
			public byte FindEventDirect;
			public byte FindEvent;
		}

		/// <summary>
		/// Inputs of the last search and its result. FindResultType is set to 0 by the date search,
		/// 1 by the value search and 2 by the event search. SuccessFindFlag becomes 1 only after a
		/// hit.
		/// </summary>
		public struct FindParametrsStruct
		{
			public byte Day;
			public byte Month;
			public byte Hour;
			public byte Minute;
			public byte Second;
			public int Year;
			public float Value;
			public float Deviation;
			public byte FindValueChannelIndex;
			public byte FindEventChannelIndex;
			public byte SuccessFindFlag;
			public byte FindResultType;

			/// <summary>
			/// FindValueResultOffset and FindEventResultOffset are archive sample indices. The next
			/// repeated search of the same kind resumes from them.
			/// </summary>
			public DateTime FindDateTime;
			public int FindValueResultOffset;
			public byte FindValueResultDirection;
			public byte FindValueResultChannelIndex;
			public float FindValueResultValue;
			public float FindValueResultDeviation;
			public int FindEventResultOffset;
			public byte FindEventResultDirection;
			public byte FindEventResultChannelIndex;
			public byte FindEventResultEvent;
		}

		/// <summary>
		/// Thread argument for FindValueThread and FindEventThread. Direction 0 scans forward and
		/// any other value scans backward. Event 0..3 selects a status code, and 4 and above select
		/// a setpoint bit.
		/// </summary>
		public struct FindValueOrEventStruct
		{
			public float Value;
			public float Deviation;
			public byte ChannelIndex;
			public byte Event;
			public byte Direction;
		}

		#endregion
		#region Процедуры и функции

		#region Пользовательские функции

		/// <summary>
		/// Turns the samples and flags between startDateTime and stopDateTime into per-channel
		/// point lists for Graph or Print. The out arrays always hold ChannelCount lists, possibly
		/// empty, so callers can index them without checks. pointStartIndex and pointStopIndex are
		/// the first and last archive indices inside the range. Values are normalized to 0..1 by
		/// each channel's Min and Max, and points with EmptyFlag 1 mark where a line must break.
		/// </summary>
		public static void Proccessing(
			DateTime startDateTime, 
			DateTime stopDateTime, 
			byte compressFlag, 
			int archiveSecondsInInterval,
			out int pointStartIndex, 
			out int pointStopIndex,
			out System.Collections.Generic.List<Graph.ValuePointStruct>[] valuePointSeries,
			out System.Collections.Generic.List<Graph.SetpointPointStruct>[] setpointPointSeries,
			out System.Collections.Generic.List<Graph.FlagStruct> flagSeries)
		{
			#region Определение событий и изменений такта в интервале отображения

			// Flags are taken whatever the compression mode; only their code and time are kept.
			flagSeries = new System.Collections.Generic.List<Graph.FlagStruct>();
			for (int i = 0; i < archiveStruct.StartStopFlagStructs.Length; i++)
			{
				if (archiveStruct.StartStopFlagStructs[i].DateTime >= startDateTime && 
				    archiveStruct.StartStopFlagStructs[i].DateTime <= stopDateTime)
				{
					Graph.FlagStruct newFlagPoint = new Graph.FlagStruct();
					newFlagPoint.Code = archiveStruct.StartStopFlagStructs[i].Code;
					newFlagPoint.DateTime = archiveStruct.StartStopFlagStructs[i].DateTime;
					flagSeries.Add(newFlagPoint);
				}
			}

			// Allocated before any early return, so even an empty range yields non-null lists.
			valuePointSeries = new System.Collections.Generic.List<Graph.ValuePointStruct>[archiveStruct.ChannelCount];
			setpointPointSeries = new System.Collections.Generic.List<Graph.SetpointPointStruct>[archiveStruct.ChannelCount];

			for (byte channelIndex = 0; channelIndex < archiveStruct.ChannelCount; channelIndex++)
			{
				valuePointSeries[channelIndex] = new System.Collections.Generic.List<Graph.ValuePointStruct>();
				setpointPointSeries[channelIndex] = new System.Collections.Generic.List<Graph.SetpointPointStruct>();
			}

			// offset counts the samples in range. The loop stops at the first time past
			// stopDateTime, which relies on DateTime being sorted. pointStartIndex stays -1 when
			// nothing matches.
			int offset = 0;
			pointStartIndex = -1;
			pointStopIndex = 0;
			for (int i = 0; i < archiveStruct.DateTime.Length; i++)
			{
				if (archiveStruct.DateTime[i] >= startDateTime && archiveStruct.DateTime[i] <= stopDateTime)
				{
					offset++;
					pointStopIndex = i;
					if (pointStartIndex == -1)
					{
						pointStartIndex = i;
					}
				}
				else if (archiveStruct.DateTime[i] > stopDateTime)
				{
					break;
				}
			}
			#endregion

			#region Если нет ни одной точки

			// No sample in range: the caller gets the flags and empty channel lists.
			if (offset == 0)
			{
				return;
			}

			#endregion

			#region Если только одна точка

			// A lone sample cannot form a line, so each channel gets one point, skipped when its
			// status is 3 or 4. With Min 0, Max 200 and a value of 50 the point sits at 0.25.
			if (offset == 1)
			{
				for (int channelIndex = 0; channelIndex < archiveStruct.ChannelCount; channelIndex++)
				{
					if (archiveStruct.ChannelStructs[channelIndex].Status[pointStopIndex] != 3 && archiveStruct.ChannelStructs[channelIndex].Status[pointStopIndex] != 4)
					{
						Graph.ValuePointStruct newChartValuePoint = new Graph.ValuePointStruct();
						newChartValuePoint.DateTime = archiveStruct.DateTime[pointStopIndex];
						newChartValuePoint.EmptyFlag = 0;
						newChartValuePoint.Value = (archiveStruct.ChannelStructs[channelIndex].Value[pointStopIndex] - archiveStruct.ChannelStructs[channelIndex].Min) / (archiveStruct.ChannelStructs[channelIndex].Max - archiveStruct.ChannelStructs[channelIndex].Min);
						valuePointSeries[channelIndex].Add(newChartValuePoint);

						Graph.SetpointPointStruct newChartSetpointPoint;
						newChartSetpointPoint = new Graph.SetpointPointStruct();
						newChartSetpointPoint.DateTime = archiveStruct.DateTime[pointStopIndex];
						newChartSetpointPoint.EmptyFlag = 0;
						newChartSetpointPoint.Setpoint = archiveStruct.ChannelStructs[channelIndex].SetpointValue[pointStopIndex];
						setpointPointSeries[channelIndex].Add(newChartSetpointPoint);
					}
				}
				return;
			}

			#endregion

			#region Если несколько точек и количество точек потребовало сжатия при отрисовке

			// Compressed path: the range is cut into buckets of archiveSecondsInInterval seconds,
			// one per chart column, and each bucket becomes at most two value points stamped with
			// its end time.
			if (compressFlag == 1)
			{
				for (byte channelIndex = 0; channelIndex < archiveStruct.ChannelCount; channelIndex++)
				{
					int startIndex = pointStartIndex;
					int stopIndex = pointStopIndex;
					// newPointDateTime is the start of the bucket and pixelDateTime its end; a
					// sample belongs to the bucket when start <= time < end. A start of 12:00:00
					// with 6 s buckets gives 12:00:00–12:00:06, then 12:00:06–12:00:12, and so on
					// while the end stays within stopDateTime.
					DateTime newPointDateTime = startDateTime;

					for (DateTime pixelDateTime = startDateTime.AddSeconds(archiveSecondsInInterval); pixelDateTime <= stopDateTime; pixelDateTime = pixelDateTime.AddSeconds(archiveSecondsInInterval))
					{
						// Per-bucket accumulators. Here offset is reused as the count of usable
						// samples in the bucket.
						float maxValue = float.MinValue;
						float minValue = float.MaxValue;
						byte setpoint = 0;
						offset = 0;

						// The scan starts where the previous bucket stopped, so each sample is
						// visited about once instead of once per bucket.
						for (int pointIndex = startIndex; pointIndex <= stopIndex; pointIndex++)
						{
							if (archiveStruct.DateTime[pointIndex] >= newPointDateTime && archiveStruct.DateTime[pointIndex] < pixelDateTime)
							{
								// Samples with status 3 or 4 are left out, so a bucket holding
								// only such samples becomes an empty point.
								if (archiveStruct.ChannelStructs[channelIndex].Status[pointIndex] != 3 && archiveStruct.ChannelStructs[channelIndex].Status[pointIndex] != 4)
								{
									if (archiveStruct.ChannelStructs[channelIndex].Value[pointIndex] > maxValue)
									{
										maxValue = archiveStruct.ChannelStructs[channelIndex].Value[pointIndex];
									}
									if (archiveStruct.ChannelStructs[channelIndex].Value[pointIndex] < minValue)
									{
										minValue = archiveStruct.ChannelStructs[channelIndex].Value[pointIndex];
									}

									// The setpoint masks of all usable samples are ORed, so the
									// bucket shows every setpoint seen inside it; masks 1 and 4
									// give 5.
									if (archiveStruct.ChannelStructs[channelIndex].SetpointValue[pointIndex] != 0)
									{
										setpoint = (byte)(setpoint | archiveStruct.ChannelStructs[channelIndex].SetpointValue[pointIndex]);
									}
									offset++;
								}
							}
							else if (archiveStruct.DateTime[pointIndex] >= pixelDateTime)
							{
								// Records the first sample of the next bucket and stops scanning
								// this one.
								startIndex = pointIndex;
								break;
							}
						}

						// Nothing usable in the bucket: an EmptyFlag point breaks the line at this
						// column.
						if (offset == 0)
						{
							Graph.ValuePointStruct newChartValuePoint = new Graph.ValuePointStruct();
							Graph.SetpointPointStruct newChartSetpointPoint = new Graph.SetpointPointStruct();

							newChartValuePoint.DateTime = newChartSetpointPoint.DateTime = pixelDateTime;

							newChartSetpointPoint.EmptyFlag = 1;
							newChartValuePoint.EmptyFlag = 1;

							newChartSetpointPoint.Setpoint = 0;
							newChartValuePoint.Value = 0;

							valuePointSeries[channelIndex].Add(newChartValuePoint);
							setpointPointSeries[channelIndex].Add(newChartSetpointPoint);
						}
						else if (offset == 1)
						{
							// One sample: a single point, whose value is maxValue because that one
							// sample is both the maximum and the minimum.
							Graph.ValuePointStruct newChartPoint = new Graph.ValuePointStruct();
							Graph.SetpointPointStruct newChartSetpointPoint = new Graph.SetpointPointStruct();
							newChartPoint.DateTime = newChartSetpointPoint.DateTime = pixelDateTime;
							newChartSetpointPoint.EmptyFlag = 0;
							newChartPoint.EmptyFlag = 0;
							newChartPoint.Value = ((maxValue - archiveStruct.ChannelStructs[channelIndex].Min) / (archiveStruct.ChannelStructs[channelIndex].Max - archiveStruct.ChannelStructs[channelIndex].Min));
							newChartSetpointPoint.Setpoint = setpoint;
							valuePointSeries[channelIndex].Add(newChartPoint);
							setpointPointSeries[channelIndex].Add(newChartSetpointPoint);
						}
						else if (offset >= 2)
						{
							// Two or more samples: the max point followed by the min point at the
							// same time draws a vertical stroke over the bucket's spread, so peaks
							// survive compression. A single setpoint point is enough for the
							// bucket.
							Graph.ValuePointStruct newChartValuePoint1 = new Graph.ValuePointStruct();
							Graph.ValuePointStruct newChartValuePoint2 = new Graph.ValuePointStruct();

							newChartValuePoint1.DateTime = newChartValuePoint2.DateTime = pixelDateTime;
							newChartValuePoint2.EmptyFlag = 0;
							newChartValuePoint1.EmptyFlag = 0;

							newChartValuePoint1.Value = ((maxValue - archiveStruct.ChannelStructs[channelIndex].Min) / (archiveStruct.ChannelStructs[channelIndex].Max - archiveStruct.ChannelStructs[channelIndex].Min));
							newChartValuePoint2.Value = ((minValue - archiveStruct.ChannelStructs[channelIndex].Min) / (archiveStruct.ChannelStructs[channelIndex].Max - archiveStruct.ChannelStructs[channelIndex].Min));

							valuePointSeries[channelIndex].Add(newChartValuePoint1);
							valuePointSeries[channelIndex].Add(newChartValuePoint2);

							Graph.SetpointPointStruct newChartSetpointPoint = new Graph.SetpointPointStruct();
							newChartSetpointPoint.DateTime = pixelDateTime;
							newChartSetpointPoint.EmptyFlag = 0;
							newChartSetpointPoint.Setpoint = setpoint;
							setpointPointSeries[channelIndex].Add(newChartSetpointPoint);
						}

						// The bucket start advances in step with pixelDateTime.
						newPointDateTime = newPointDateTime.AddSeconds(archiveSecondsInInterval);
					}
				}

				return;
			}

			#endregion

			#region Если несколько точек, включая обрывы и потери связи, и количество точек не потребовало сжатия при отрисовке

			else
			{
				// Uncompressed path: every sample becomes a point, and extra empty points are
				// added where the data has gaps.
				for (byte channelIndex = 0; channelIndex < archiveStruct.ChannelCount; channelIndex++)
				{
					// The loop stops one short of pointStopIndex because it reads pointIndex + 1;
					// the last sample is added after the loop.
					for (int pointIndex = pointStartIndex; pointIndex < pointStopIndex; pointIndex++)
					{
						// Status 3 or 4 gives an empty point at the sample time, so the line
						// breaks there.
						if (archiveStruct.ChannelStructs[channelIndex].Status[pointIndex] == 3 || 
						    archiveStruct.ChannelStructs[channelIndex].Status[pointIndex] == 4)
						{
							Graph.ValuePointStruct newChartValuePoint = new Graph.ValuePointStruct();
							Graph.SetpointPointStruct newChartSetpointPoint = new Graph.SetpointPointStruct();

							newChartValuePoint.DateTime = newChartSetpointPoint.DateTime = archiveStruct.DateTime[pointIndex];

							newChartSetpointPoint.EmptyFlag = 1;
							newChartValuePoint.EmptyFlag = 1;

							newChartSetpointPoint.Setpoint = 0;
							newChartValuePoint.Value = 0;

							valuePointSeries[channelIndex].Add(newChartValuePoint);
							setpointPointSeries[channelIndex].Add(newChartSetpointPoint);
						}
						else
						{
							Graph.ValuePointStruct newChartValuePoint = new Graph.ValuePointStruct();
							Graph.SetpointPointStruct newChartSetpointPoint = new Graph.SetpointPointStruct();

							newChartValuePoint.DateTime = newChartSetpointPoint.DateTime = archiveStruct.DateTime[pointIndex];

							newChartSetpointPoint.EmptyFlag = 0;
							newChartValuePoint.EmptyFlag = 0;

							newChartValuePoint.Value = ((archiveStruct.ChannelStructs[channelIndex].Value[pointIndex] - archiveStruct.ChannelStructs[channelIndex].Min) / (archiveStruct.ChannelStructs[channelIndex].Max - archiveStruct.ChannelStructs[channelIndex].Min));
							newChartSetpointPoint.Setpoint = archiveStruct.ChannelStructs[channelIndex].SetpointValue[pointIndex];

							valuePointSeries[channelIndex].Add(newChartValuePoint);
							setpointPointSeries[channelIndex].Add(newChartSetpointPoint);
						}

						// A spacing longer than Interval means samples are missing, so an empty
						// point 500 ms after this sample breaks the line across the gap. With
						// Interval 1 and samples at 12:00:00 and 12:00:05, 5 > 1 puts an empty
						// point at 12:00:00.5.
						if ((archiveStruct.DateTime[pointIndex + 1] - archiveStruct.DateTime[pointIndex]).TotalSeconds > (archiveStruct.Interval))
						{
							Graph.ValuePointStruct newChartValuePoint = new Graph.ValuePointStruct();
							Graph.SetpointPointStruct newChartSetpointPoint = new Graph.SetpointPointStruct();

							newChartValuePoint.DateTime = newChartSetpointPoint.DateTime = archiveStruct.DateTime[pointIndex].AddMilliseconds(500);

							newChartSetpointPoint.EmptyFlag = 1;
							newChartValuePoint.EmptyFlag = 1;

							newChartSetpointPoint.Setpoint = 0;
							newChartValuePoint.Value = 0;

							valuePointSeries[channelIndex].Add(newChartValuePoint);
							setpointPointSeries[channelIndex].Add(newChartSetpointPoint);
						}
					}

					// Last sample in range, treated as in the loop but with no gap check, since no
					// later sample is read.
					if (archiveStruct.ChannelStructs[channelIndex].Status[pointStopIndex] == 3 || archiveStruct.ChannelStructs[channelIndex].Status[pointStopIndex] == 4)
					{
						Graph.ValuePointStruct newChartValuePoint = new Graph.ValuePointStruct();
						Graph.SetpointPointStruct newChartSetpointPoint = new Graph.SetpointPointStruct();

						newChartValuePoint.DateTime = newChartSetpointPoint.DateTime = archiveStruct.DateTime[pointStopIndex];

						newChartSetpointPoint.EmptyFlag = 1;
						newChartValuePoint.EmptyFlag = 1;

						newChartSetpointPoint.Setpoint = 0;
						newChartValuePoint.Value = 0;

						valuePointSeries[channelIndex].Add(newChartValuePoint);
						setpointPointSeries[channelIndex].Add(newChartSetpointPoint);
					}
					else
					{
						Graph.ValuePointStruct newChartValuePoint = new Graph.ValuePointStruct();
						Graph.SetpointPointStruct newChartSetpointPoint = new Graph.SetpointPointStruct();

						newChartValuePoint.DateTime = newChartSetpointPoint.DateTime = archiveStruct.DateTime[pointStopIndex];

						newChartSetpointPoint.EmptyFlag = 0;
						newChartValuePoint.EmptyFlag = 0;

						newChartValuePoint.Value = ((archiveStruct.ChannelStructs[channelIndex].Value[pointStopIndex] - archiveStruct.ChannelStructs[channelIndex].Min) / (archiveStruct.ChannelStructs[channelIndex].Max - archiveStruct.ChannelStructs[channelIndex].Min));
						newChartSetpointPoint.Setpoint = archiveStruct.ChannelStructs[channelIndex].SetpointValue[pointStopIndex];

						valuePointSeries[channelIndex].Add(newChartValuePoint);
						setpointPointSeries[channelIndex].Add(newChartSetpointPoint);
					}
				}
			}
			#endregion
		}

		/// <summary>
		/// Asks every worker to stop by setting allThreadExit, then waits up to timeSpan on each
		/// close event in turn. It returns 0 when all of them were set and 1 otherwise. The
		/// &amp;&amp; chain stops at the first timeout, and because each of the 14 waits has its
		/// own limit, the total wait can reach 14 times timeSpan.
		/// </summary>
		public static byte StopAllThread(TimeSpan timeSpan)
		{
			allThreadExit.Set();
			if (drawEventThreadClose.WaitOne(timeSpan) == true &&
			    refreshCursorThreadClose.WaitOne(timeSpan) == true &&
			    findThreadClose.WaitOne(timeSpan) == true &&
			    FileIO.readArchiveThreadClose.WaitOne(timeSpan) == true && 
			    FileIO.exportArchiveCSVThreadClose.WaitOne(timeSpan) == true &&
			    FileIO.saveArchiveInfoThreadClose.WaitOne(timeSpan) == true &&
			    FileIO.readApplicationSettingThreadClose.WaitOne(timeSpan) == true &&
			    FileIO.writeApplicationSettingThreadClose.WaitOne(timeSpan) == true &&
				FileIO.userProtocolElementExportThreadClose.WaitOne(timeSpan) == true &&
				FileIO.userProtocolElementImportThreadClose.WaitOne(timeSpan) == true &&
			    Network.updateApplicationThreadClose.WaitOne(timeSpan) == true &&
			    Interface.waitScreenThreadClose.WaitOne(timeSpan) == true &&
			    Interface.controlsBackColorThreadClose.WaitOne(timeSpan) == true &&
			    Interface.cursorWaitScreenThreadClose.WaitOne(timeSpan) == true)
			{
				// allThreadExit is reset in both outcomes, so a thread started afterwards is not
				// told to exit at once.
				allThreadExit.Reset();
				return 0;
			}
			else
			{
				allThreadExit.Reset();
				return 1;
			}
		}

		#endregion

		#region Многопоточные функции

		#region Проверка работоспособности программы

		public static byte threadStopErrorFlag = 0;
		#endregion

		#region История зумов

		/// <summary>
		/// Zoom levels to step back out through, guarded by lockZoomHistoryList. DrawEventThread
		/// clears the list at start and stores the whole archive as entry 0 when the first view is
		/// narrower than it.
		/// </summary>
		public static System.Collections.Generic.List<ZoomHistoryStruct> zoomHistoryList = new System.Collections.Generic.List<ZoomHistoryStruct>();
		#endregion

		/// <summary>
		/// Long-running drawing thread, started with a DrawEventThreadStruct. It first resets the
		/// shared view, search and zoom state for the newly loaded archive and draws the first
		/// range. It then loops on WaitAny over nine events. Each branch resets its event, copies
		/// the shared inputs under their locks into drawArchiveStruct, rebuilds the series when the
		/// X range changes, and redraws. The series from the last rebuild are kept, so the Y-scroll
		/// and refresh branches can redraw without calling Proccessing.
		/// </summary>
		public static void DrawEventThread(object obj)
		{																		// выполняет отрисовку архива при зуме, прокрутке графика и при изменении каналов (и реквизитов каналов)
			// Cleared on entry and set on every exit path, so StopAllThread can tell that the
			// thread is still running.
			drawEventThreadClose.Reset();

			lock (Graph.lockChart)
			{
				// Chart sizes are taken from the picture box here, under Graph.lockChart because
				// RefreshCursorThread reads chartAreaRectangle under the same lock.
				Graph.chartRectangle = new System.Drawing.Rectangle(0, 0, Form1.SelfRef.pictureBox1.Width, Form1.SelfRef.pictureBox1.Height);
				Graph.chartAreaRectangle = new System.Drawing.Rectangle(Graph.CHARTAREA_LEFT_PADDING, Graph.CHARTAREA_TOP_PADDING,
					Graph.chartRectangle.Width - Graph.CHARTAREA_LEFT_PADDING - Graph.CHARTAREA_RIGHT_PADDING, Graph.chartRectangle.Height - Graph.CHARTAREA_TOP_PADDING - Graph.CHARTAREA_BOTTOM_PADDING);
			}

			double currentXSeconds;
			byte localNormalizationFlag;
			int offsetStart = 0, offsetStop = 0;
			System.Collections.Generic.List<Graph.ValuePointStruct>[] valuePointSeries;
			System.Collections.Generic.List<Graph.SetpointPointStruct>[] setpointPointSeries;
			System.Collections.Generic.List<Graph.FlagStruct> flagSeries;
			Graph.DrawArchiveStruct drawArchiveStruct = new Graph.DrawArchiveStruct();
			DrawEventThreadStruct drawStruct = (DrawEventThreadStruct)obj;

			// Order matters: WaitAny returns the lowest index among the set events, so the two
			// exit events win over any pending drawing request.
			System.Threading.ManualResetEvent[] allEvents = new System.Threading.ManualResetEvent[] {allThreadExit, drawEventThreadExit, zoomEvent, xscrollEvent, yscrollEvent, refreshChannelEvent, refreshFlagEvent, printEvent, refreshEvent};
			int index;

			#region Кэширование параметров архива

			lock (lockChartArchiveParametrs)
			{
				// The initial view comes from the thread argument, and the scroll step is a tenth
				// of its length.
				currentXMin = drawStruct.StartDateTime;
				currentXMax = drawStruct.StopDateTime;
				TimeSpan span = currentXMax - currentXMin;
				currentXSeconds = span.TotalSeconds;

				scrollStepSeconds = (int)(Math.Ceiling(currentXSeconds / 10f));
				scrollStepValue = 0.1f;

				// Rebuilt from scratch: every slot starts at 0, and only channels present in the
				// archive are switched on, together with their setpoint flags.
				channelEnabled = new byte[24];
				setpointEnabled = new byte[24][];
				for (byte channelNumber = 0; channelNumber < 24; channelNumber++)
				{
					channelEnabled[channelNumber] = 0;
					setpointEnabled[channelNumber] = new byte[4];
					for (byte setpointIndex = 0; setpointIndex < 4; setpointIndex++)
					{
						setpointEnabled[channelNumber][setpointIndex] = 0;
					}
				}

				for (byte channelIndex = 0; channelIndex < archiveStruct.ChannelCount; channelIndex++)
				{
					channelEnabled[archiveStruct.ChannelStructs[channelIndex].ChannelNumber] = 1;
					for (byte setpointIndex = 0; setpointIndex < 4; setpointIndex++)
					{
						setpointEnabled[archiveStruct.ChannelStructs[channelIndex].ChannelNumber][setpointIndex] = archiveStruct.ChannelStructs[channelIndex].SetpointEnabled[setpointIndex];
					}
				}

				archiveMode = drawArchiveStruct.archiveMode = 0;
			}

			lock (lockFindParametrs)
			{
				// Search defaults point at the first archive sample, with zero value and deviation
				// and no result.
				findParametrsStruct = new FindParametrsStruct();
				findParametrsStruct.Day = (byte)archiveStruct.DateTime[0].Day;
				findParametrsStruct.Month = (byte)archiveStruct.DateTime[0].Month;
				findParametrsStruct.Year = archiveStruct.DateTime[0].Year;
				findParametrsStruct.Hour = (byte)archiveStruct.DateTime[0].Hour;
				findParametrsStruct.Minute = (byte)archiveStruct.DateTime[0].Minute;
				findParametrsStruct.Second = (byte)archiveStruct.DateTime[0].Second;
				findParametrsStruct.FindValueChannelIndex = 0;
				findParametrsStruct.Value = 0.0f;
				findParametrsStruct.Deviation = 0.0f;
				findParametrsStruct.SuccessFindFlag = 0;
			}

			lock (lockZoomHistoryList)
			{
				// History is reset for the new archive. If the first view is narrower than the
				// whole archive, the full range is stored so that zooming out can return to it.
				zoomHistoryList.Clear();
				if (drawStruct.StartDateTime != archiveStruct.DateTime[0] || drawStruct.StopDateTime != archiveStruct.DateTime[archiveStruct.DateTime.Length - 1])
				{
					ZoomHistoryStruct zoomHistory = new ZoomHistoryStruct();
					zoomHistory.xMax = archiveStruct.DateTime[archiveStruct.DateTime.Length - 1];
					zoomHistory.xMin = archiveStruct.DateTime[0];
					zoomHistory.yMax = 1.0f;
					zoomHistory.yMin = 0.0f;
					zoomHistoryList.Add(zoomHistory);
				}
			}

			drawArchiveStruct.cursorDateTimePosition = new DateTime[2];
			cursorDateTimePosition = new DateTime[2];
			// Cursors start a tenth of the view in from each edge, so a 12:00–13:00 view places
			// them at 12:06 and 12:54.
			drawArchiveStruct.cursorDateTimePosition[0] = cursorDateTimePosition[0] = currentXMin.AddSeconds(currentXSeconds / 10.0);
			drawArchiveStruct.cursorDateTimePosition[1] = cursorDateTimePosition[1] = currentXMax.Subtract(TimeSpan.FromSeconds(currentXSeconds / 10.0));

			// Seconds per chart column, rounded up. A 3600 s view over a divisor of 600 gives 6;
			// with an Interval of 1 s that exceeds the interval and turns compression on.
			archiveSecondsInInterval = (int)(Math.Ceiling(currentXSeconds / Graph.CHARTAREA_MIN_WIDTH));
			if (archiveSecondsInInterval > archiveStruct.Interval)
			{
				compressFlag = 1;
			}
			else
			{
				compressFlag = 0;
			}
			#endregion 

			// Builds the first series; its out indices go straight into currentStartIndex and
			// currentStopIndex.
			Proccessing(drawStruct.StartDateTime, drawStruct.StopDateTime, compressFlag, archiveSecondsInInterval, out currentStartIndex, out currentStopIndex, out valuePointSeries, out setpointPointSeries, out flagSeries);

			#region Вычисление параметров графика и канала

			// The view starts on the whole normalized Y range 0..1.
			drawArchiveStruct.viewYMin = currentYMin = 0f;
			drawArchiveStruct.viewYMax = currentYMax = 1f;

			// xMin and xMax are the archive's own ends; viewXMin and viewXMax are the visible
			// part.
			drawArchiveStruct.xMin = archiveStruct.DateTime[0];
			drawArchiveStruct.xMax = archiveStruct.DateTime[archiveStruct.DateTime.Length - 1];
			drawArchiveStruct.viewXMin = currentXMin;
			drawArchiveStruct.viewXMax = currentXMax;

			// DrawArchiveStruct gets its own copies of the 24-slot arrays. Later redraws refresh
			// these copies from the shared arrays under the lock and pass only the copies to
			// Graph.
			drawArchiveStruct.pictureBox = Form1.SelfRef.pictureBox1;
			drawArchiveStruct.channelEnabled = new byte[24];
			drawArchiveStruct.setpointEnabled = new byte[24][];
			for (byte channelNumber = 0; channelNumber < 24; channelNumber++)
			{
				drawArchiveStruct.channelEnabled[channelNumber] = channelEnabled[channelNumber];
				drawArchiveStruct.setpointEnabled[channelNumber] = new byte[4];
				for (byte setpointIndex = 0; setpointIndex < 4; setpointIndex++)
				{
					drawArchiveStruct.setpointEnabled[channelNumber][setpointIndex] = setpointEnabled[channelNumber][setpointIndex];
				}
			}

			drawArchiveStruct.channelNumber = new byte[archiveStruct.ChannelCount];
			for (int c = 0; c < archiveStruct.ChannelCount; c++)
			{
				drawArchiveStruct.channelNumber[c] = archiveStruct.ChannelStructs[c].ChannelNumber;
			}
			// Decides whether the Y axis shows real units or normalized values, and returns the
			// axis title and limits.
			CheckChannelParametrs(drawArchiveStruct.channelEnabled, out localNormalizationFlag, out drawArchiveStruct.yTitle, out drawArchiveStruct.axisMaxValue, out drawArchiveStruct.axisMinValue);

			drawArchiveStruct.activeChannelIndex = archiveChannelIndex = 0;

			// Sets archiveFlagIndex to 0 when the archive has any flag with code 1..4 and to -1
			// otherwise; offsetStart serves only as a loop counter here.
			index = -1;
			for (offsetStart = 0; offsetStart < archiveStruct.StartStopFlagStructs.Length; offsetStart++)
			{
				if (archiveStruct.StartStopFlagStructs[offsetStart].Code >= 1 &&
				    archiveStruct.StartStopFlagStructs[offsetStart].Code <= 4)
				{
					index = 0;
					break;
				}
			}
			drawArchiveStruct.activeFlagIndex = archiveFlagIndex = index;
			#endregion

			Graph.DrawArchive(ref valuePointSeries, ref setpointPointSeries, ref flagSeries, drawArchiveStruct);

			// Status line: archive interval, whether values are normalized and, when compressing,
			// ceil(archiveSecondsInInterval / Interval) archive samples per pixel column. 6 s per
			// column with a 2 s Interval shows 1:3.
			string label3Text = "Такт архива: " + archiveStruct.Interval.ToString(System.Globalization.CultureInfo.InvariantCulture) + " сек | Нормализация: ";
			if (localNormalizationFlag == 1)
			{
				label3Text += "Да | Сжатие: ";
				if (compressFlag == 1)
				{
					label3Text += "Да | Масштаб (px:точек архива): 1:" + ((int)Math.Ceiling((float)archiveSecondsInInterval / (float)(archiveStruct.Interval))).ToString(System.Globalization.CultureInfo.InvariantCulture);
				}
				else
				{
					label3Text += "Нет";
				}
			}
			else
			{
				label3Text += "Нет | Сжатие: ";
				if (compressFlag == 1)
				{
					label3Text += "Да | Масштаб (px:точек архива): 1:" + ((int)Math.Ceiling((float)archiveSecondsInInterval / (float)(archiveStruct.Interval))).ToString(System.Globalization.CultureInfo.InvariantCulture);
				}
				else
				{
					label3Text += "Нет";
				}
			}
			// Controls are updated through BeginInvoke on the form. Each call is waited on for up
			// to Interface.asyncTimeWait, so the updates normally run in order without blocking
			// this thread indefinitely.
			Form1.SelfRef.BeginInvoke(new Interface.LabelTextDelegate(Interface.LabelTextInterface), Form1.SelfRef, Form1.SelfRef.label3, label3Text).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
			Form1.SelfRef.BeginInvoke(new Interface.LabelTextDelegate(Interface.LabelTextInterface), Form1.SelfRef, Form1.SelfRef.label4, archiveStruct.FilePath).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
			Form1.SelfRef.BeginInvoke(new Interface.ArchiveInfoDelegate(Interface.ArchiveInfoInterface)).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
			Form1.SelfRef.BeginInvoke(new Interface.StartWorkWithArchiveDelegate(Interface.StartWorkWithArchiveInterface), drawArchiveStruct.xMin, drawArchiveStruct.xMax, drawArchiveStruct.viewXMin, drawArchiveStruct.viewXMax).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);

			// From here on the thread only reacts to events.
			while (true)
			{
				// With a one-day timeout WaitAny returns WaitHandle.WaitTimeout when nothing was
				// set. No branch matches that value, so the loop simply waits again.
				index = System.Threading.WaitHandle.WaitAny(allEvents, TimeSpan.FromDays(1.0f));

				if (index == 0)
				{
					drawEventThreadClose.Set();
					return;
				}

				else if (index == 1)
				{
					// Unlike allThreadExit, drawEventThreadExit also clears Graph.chartIsDraw
					// before the close event is set.
					Graph.chartIsDraw = 0;
					drawEventThreadClose.Set();
					return;
				}

				else if (index == 2)
				{
					// Zoom: the new X and Y ranges are applied and the series rebuilt, because the
					// seconds per column change with the width.
					zoomEvent.Reset();

					#region Кэширование новых входных параметров

					DateTime localXMin, localXMax;
					float localYMin, localYMax;
					lock (lockChartArchiveParametrs)
					{
						currentXMin = localXMin = newXMin;
						currentXMax = localXMax = newXMax;
						currentYMin = localYMin = newYMin;
						currentYMax = localYMax = newYMax;
						TimeSpan span = localXMax - localXMin;
						currentXSeconds = span.TotalSeconds;
						// After a zoom the Y scroll step becomes a tenth of the visible Y range,
						// so 0.2..0.6 gives 0.04.
						scrollStepSeconds = (int)(Math.Ceiling(currentXSeconds / 10d));
						scrollStepValue = (localYMax - localYMin) / 10f;

						archiveSecondsInInterval = (int)(Math.Ceiling(currentXSeconds / Graph.CHARTAREA_MIN_WIDTH));
						if (archiveSecondsInInterval > archiveStruct.Interval)
						{
							compressFlag = 1;
						}
						else
						{
							compressFlag = 0;
						}
					}
					#endregion

					// The indices go to locals first and are published after drawing.
					Proccessing(localXMin, localXMax, compressFlag, archiveSecondsInInterval, out offsetStart, out offsetStop, out valuePointSeries, out setpointPointSeries, out flagSeries);

					#region Подготовка параметров анализа и отрисовки к рисованию

					drawArchiveStruct.viewYMin = localYMin;
					drawArchiveStruct.viewYMax = localYMax;
					drawArchiveStruct.viewXMin = localXMin;
					drawArchiveStruct.viewXMax = localXMax;

					lock (lockArchiveMode)
					{
						// archiveMode is read under its own lock, separately from the view
						// parameters.
						drawArchiveStruct.archiveMode = archiveMode;
					}

					lock (lockChartArchiveParametrs)
					{
						for (byte channelNumber = 0; channelNumber < 24; channelNumber++)
						{
							drawArchiveStruct.channelEnabled[channelNumber] = channelEnabled[channelNumber];
						}

						drawArchiveStruct.activeChannelIndex = archiveChannelIndex;
						drawArchiveStruct.activeFlagIndex = archiveFlagIndex;

						// Cursor times are copied as well, so the redraw shows the cursors at
						// their current shared positions.
						drawArchiveStruct.cursorDateTimePosition[0] = cursorDateTimePosition[0];
						drawArchiveStruct.cursorDateTimePosition[1] = cursorDateTimePosition[1];
					}
					#endregion

					Graph.DrawArchive(ref valuePointSeries, ref setpointPointSeries, ref flagSeries, drawArchiveStruct);

					label3Text = "Такт архива: " + (archiveStruct.Interval).ToString(System.Globalization.CultureInfo.InvariantCulture) + " сек | Нормализация: ";
					if (localNormalizationFlag == 1)
					{
						label3Text += "Да | Сжатие: ";
						if (compressFlag == 1)
						{
							label3Text += "Да | Масштаб (px:точек архива): 1:" + ((int)Math.Ceiling(archiveSecondsInInterval / (float)(archiveStruct.Interval))).ToString(System.Globalization.CultureInfo.InvariantCulture);
						}
						else
						{
							label3Text += "Нет";
						}
					}
					else
					{
						label3Text += "Нет | Сжатие: ";
						if (compressFlag == 1)
						{
							label3Text += "Да | Масштаб (px:точек архива): 1:" + ((int)Math.Ceiling(archiveSecondsInInterval / (float)(archiveStruct.Interval))).ToString(System.Globalization.CultureInfo.InvariantCulture);
						}
						else
						{
							label3Text += "Нет";
						}
					}
					Form1.SelfRef.BeginInvoke(new Interface.LabelTextDelegate(Interface.LabelTextInterface), Form1.SelfRef, Form1.SelfRef.label3, label3Text).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);

					// Indices of the range just drawn are published after the draw.
					lock (lockChartArchiveParametrs)
					{
						currentStartIndex = offsetStart;
						currentStopIndex = offsetStop;
					}
				}

				else if (index == 3)
				{
					// Horizontal scroll: the view moves and normally keeps its width.
					xscrollEvent.Reset();

					#region Кэширование новых входных параметров

					DateTime localXMin, localXMax;
					lock (lockChartArchiveParametrs)
					{
						// currentXSeconds is the width of the old range. The clamping below uses
						// it, so a clamped view keeps the previous width.
						DateTime oldXMin = currentXMin;
						DateTime oldXMax = currentXMax;
						localXMin = currentXMin = newXMin;
						localXMax = currentXMax = newXMax;
						TimeSpan span = oldXMax - oldXMin;
						currentXSeconds = span.TotalSeconds;
					}
					#endregion

					// если x-min выходит за рамки
					if (localXMin < archiveStruct.DateTime[0])
					{
						// Clamps at the archive start and keeps the width: an archive starting at
						// 10:00, a 600 s width and a request from 09:58 give 10:00–10:10. The
						// corrected range is also written back to newXMin and newXMax.
						lock (lockChartArchiveParametrs)
						{
							localXMin = currentXMin = newXMin = archiveStruct.DateTime[0];
							localXMax = currentXMax = newXMax = localXMin.AddSeconds(currentXSeconds);
						}
					}
					// если x-max выходит за рамки
					else if (localXMax > archiveStruct.DateTime[archiveStruct.DateTime.Length - 1])
					{
						// Same at the end: the view ends on the last sample and starts one width
						// earlier.
						lock (lockChartArchiveParametrs)
						{
							localXMax = currentXMax = newXMax = archiveStruct.DateTime[archiveStruct.DateTime.Length - 1];
							localXMin = currentXMin = newXMin = localXMax.Subtract(TimeSpan.FromSeconds(currentXSeconds));
						}
					}

					#region Кэширование новых параметров зума
					// Every zoom level after entry 0 is moved to start at the new view start with
					// its own width, or is pinned to the archive end when it would run past it.
					// This keeps stepping back out of a zoom near the scrolled position.
					lock (lockZoomHistoryList)
					{
						if (zoomHistoryList.Count > 1)
						{
							for (int c = 1; c < zoomHistoryList.Count; c++)
							{
								ZoomHistoryStruct zoomHistory = zoomHistoryList[c];
								TimeSpan span = zoomHistory.xMax - zoomHistory.xMin;
								double localCurrentXSeconds = span.TotalSeconds;
								DateTime localNewXMax = localXMin.AddSeconds(localCurrentXSeconds);
								if (localNewXMax > archiveStruct.DateTime[archiveStruct.DateTime.Length - 1])
								{
									zoomHistory.xMax = archiveStruct.DateTime[archiveStruct.DateTime.Length - 1];
									zoomHistory.xMin = archiveStruct.DateTime[archiveStruct.DateTime.Length - 1].Subtract(TimeSpan.FromSeconds(localCurrentXSeconds));
								}
								else
								{
									zoomHistory.xMin = localXMin;
									zoomHistory.xMax = localNewXMax;
								}
								zoomHistoryList[c] = zoomHistory;
							}
						}
					}
					#endregion

					// compressFlag and archiveSecondsInInterval are not recomputed here; they keep
					// the values from the last zoom or from the start of the thread.
					Proccessing(localXMin, localXMax, compressFlag, archiveSecondsInInterval, out offsetStart, out offsetStop, out valuePointSeries, out setpointPointSeries,
					    out flagSeries);

					#region Подготовка параметров анализа и отрисовки к рисованию

					drawArchiveStruct.viewXMin = localXMin;
					drawArchiveStruct.viewXMax = localXMax;

					lock (lockArchiveMode)
					{
						drawArchiveStruct.archiveMode = archiveMode;
					}

					lock (lockChartArchiveParametrs)
					{
						for (byte channelNumber = 0; channelNumber < 24; channelNumber++)
						{
							drawArchiveStruct.channelEnabled[channelNumber] = channelEnabled[channelNumber];
						}
						drawArchiveStruct.activeChannelIndex = archiveChannelIndex;
						drawArchiveStruct.activeFlagIndex = archiveFlagIndex;
						drawArchiveStruct.cursorDateTimePosition[0] = cursorDateTimePosition[0];
						drawArchiveStruct.cursorDateTimePosition[1] = cursorDateTimePosition[1];
					}
					#endregion

					Graph.DrawArchive(ref valuePointSeries, ref setpointPointSeries, ref flagSeries, drawArchiveStruct);
					lock (lockChartArchiveParametrs)
					{
						currentStartIndex = offsetStart;
						currentStopIndex = offsetStop;
					}
				}

				else if (index == 4)
				{
					// Vertical scroll: only the Y bounds change, so the existing series are
					// redrawn without calling Proccessing.
					yscrollEvent.Reset();

					#region Кэширование новых входных параметров

					float yRange;
					float localYMax, localYMin;
					lock (lockChartArchiveParametrs)
					{
						localYMin = currentYMin = newYMin;
						localYMax = currentYMax = newYMax;
						yRange = localYMax - localYMin;
					}

					// A request whose max is not above its min is dropped, and the loop waits
					// again. Otherwise the range is shifted back inside 0..1 and keeps its size:
					// -0.1..0.3 becomes 0..0.4, and 0.8..1.2 becomes 0.6..1.
					if (localYMax > localYMin)
					{
						if (localYMin < 0f)
						{
							lock (lockChartArchiveParametrs)
							{
								localYMin = 0f;
								localYMax = yRange;
							}
						}
						else if (localYMax > 1f)
						{
							lock (lockChartArchiveParametrs)
							{
								localYMax = 1f;
								localYMin = 1f - yRange;
							}
						}
					}
					else
					{
						continue;
					}
					#endregion

					#region Подготовка параметров анализа и отрисовки к рисованию
					drawArchiveStruct.viewYMax = localYMax;
					drawArchiveStruct.viewYMin = localYMin;

					lock (lockArchiveMode)
					{
						drawArchiveStruct.archiveMode = archiveMode;
					}

					lock (lockChartArchiveParametrs)
					{
						for (byte channelNumber = 0; channelNumber < 24; channelNumber++)
						{
							drawArchiveStruct.channelEnabled[channelNumber] = channelEnabled[channelNumber];
						}
						drawArchiveStruct.activeChannelIndex = archiveChannelIndex;
						drawArchiveStruct.activeFlagIndex = archiveFlagIndex;
						drawArchiveStruct.cursorDateTimePosition[0] = cursorDateTimePosition[0];
						drawArchiveStruct.cursorDateTimePosition[1] = cursorDateTimePosition[1];
					}
					#endregion

					Graph.DrawArchive(ref valuePointSeries, ref setpointPointSeries, ref flagSeries, drawArchiveStruct);

					// The clamped bounds replace the requested values that were stored in current*
					// above.
					lock (lockChartArchiveParametrs)
					{
						currentYMin = localYMin;
						currentYMax = localYMax;
					}
				}

				else if (index == 5)
				{
					// Channel visibility changed: the same series are redrawn, but the axis kind
					// and title are recomputed for the now-enabled channels and the status line is
					// rewritten.
					refreshChannelEvent.Reset();

					#region Подготовка параметров анализа и отрисовки к рисованию

					lock (lockArchiveMode)
					{
						drawArchiveStruct.archiveMode = archiveMode;
					}

					lock (lockChartArchiveParametrs)
					{
						drawArchiveStruct.activeChannelIndex = archiveChannelIndex;
						drawArchiveStruct.activeFlagIndex = archiveFlagIndex;
						drawArchiveStruct.cursorDateTimePosition[0] = cursorDateTimePosition[0];
						drawArchiveStruct.cursorDateTimePosition[1] = cursorDateTimePosition[1];
						for (byte channelNumber = 0; channelNumber < 24; channelNumber++)
						{
							drawArchiveStruct.channelEnabled[channelNumber] = channelEnabled[channelNumber];
						}
					}

					CheckChannelParametrs(channelEnabled, out localNormalizationFlag, out drawArchiveStruct.yTitle, out drawArchiveStruct.axisMaxValue, out drawArchiveStruct.axisMinValue);
					#endregion

					Graph.DrawArchive(ref valuePointSeries, ref setpointPointSeries, ref flagSeries, drawArchiveStruct);
					label3Text = "Такт архива: " + (archiveStruct.Interval).ToString(System.Globalization.CultureInfo.InvariantCulture) + " сек | Нормализация: ";
					if (localNormalizationFlag == 1)
					{
						label3Text += "Да | Сжатие: ";
						if (compressFlag == 1)
						{
							label3Text += "Да | Масштаб (px:точек архива): 1:" + ((int)Math.Ceiling(archiveSecondsInInterval / (float)(archiveStruct.Interval))).ToString(System.Globalization.CultureInfo.InvariantCulture);
						}
						else
						{
							label3Text += "Нет";
						}
					}
					else
					{
						label3Text += "Нет | Сжатие: ";
						if (compressFlag == 1)
						{
							label3Text += "Да | Масштаб (px:точек архива): 1:" + ((int)Math.Ceiling(archiveSecondsInInterval / (float)(archiveStruct.Interval))).ToString(System.Globalization.CultureInfo.InvariantCulture);
						}
						else
						{
							label3Text += "Нет";
						}
					}
					Form1.SelfRef.BeginInvoke(new Interface.LabelTextDelegate(Interface.LabelTextInterface), Form1.SelfRef, Form1.SelfRef.label3, label3Text).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
				}

				else if (index == 6)
				{
					// Flag selection or mode changed: redraw with the current selections only.
					refreshFlagEvent.Reset();
					lock (lockArchiveMode)
					{
						drawArchiveStruct.archiveMode = archiveMode;
					}

					lock (lockChartArchiveParametrs)
					{
						for (byte i = 0; i < 24; i++)
						{
							drawArchiveStruct.channelEnabled[i] = channelEnabled[i];
						}
						drawArchiveStruct.activeChannelIndex = archiveChannelIndex;
						drawArchiveStruct.activeFlagIndex = archiveFlagIndex;
						drawArchiveStruct.cursorDateTimePosition[0] = cursorDateTimePosition[0];
						drawArchiveStruct.cursorDateTimePosition[1] = cursorDateTimePosition[1];
					}
					Graph.DrawArchive(ref valuePointSeries, ref setpointPointSeries, ref flagSeries, drawArchiveStruct);
				}

				else if (index == 7)
				{
					// Print request: builds a bitmap with Print.PrintArchive and opens a preview;
					// the on-screen chart state is left unchanged.
					printEvent.Reset();
					byte flag;
					byte printNormalizationFlag;
					ApplicationSettingStruct applicationSettingStructInternal;
					Print.PrintArchiveStruct printArchiveStruct = new Print.PrintArchiveStruct();

					System.Collections.Generic.List<Graph.ValuePointStruct>[] localValuePointSeries;
					System.Collections.Generic.List<Graph.SetpointPointStruct>[] localSetpointPointSeries;
					System.Collections.Generic.List<Graph.FlagStruct> localFlagSeries;

					int currentOffsetStart = 0, currentOffsetStop = 0;

					// Wait screen without a cancel button. It is closed below before the preview
					// or the error message appears.
					Interface.WaitScreenThreadFunc(new Interface.WaitScreenStruct() {DescriptionText = "Подготовка к печати", ProcentText = string.Empty, CancelButtonShow = 0, FormHeight = 64});

					lock (lockApplicationSetting)
					{
						// Settings are copied once, so the whole printout uses one consistent set.
						applicationSettingStructInternal = applicationSettingStruct;
					}
					Form6.SelfRef.printDocument1.PrinterSettings.PrinterName = Print.printerSettings.PrinterName;
					Form6.SelfRef.printDocument1.DocumentName = "print_" + archiveStruct.FileName;

					// ScaleMode 0 prints the whole archive on the full 0..1 Y range; other values
					// print exactly the current view. Either way the screen's compressFlag and
					// archiveSecondsInInterval are passed to Proccessing.
					if (applicationSettingStructInternal.ScaleMode == 0)
					{
						printArchiveStruct.viewXMax = printArchiveStruct.xMax = drawArchiveStruct.xMax;
						printArchiveStruct.viewXMin = printArchiveStruct.xMin = drawArchiveStruct.xMin;
						printArchiveStruct.viewYMax = 1;
						printArchiveStruct.viewYMin = 0;

						Proccessing(printArchiveStruct.xMin, printArchiveStruct.xMax, compressFlag, archiveSecondsInInterval, out currentOffsetStart, out currentOffsetStop, out localValuePointSeries, out localSetpointPointSeries, out localFlagSeries);
					}
					else
					{
						printArchiveStruct.xMax = drawArchiveStruct.xMax;
						printArchiveStruct.xMin = drawArchiveStruct.xMin;
						printArchiveStruct.viewXMax = drawArchiveStruct.viewXMax;
						printArchiveStruct.viewXMin = drawArchiveStruct.viewXMin;
						printArchiveStruct.viewYMax = drawArchiveStruct.viewYMax;
						printArchiveStruct.viewYMin = drawArchiveStruct.viewYMin;
						Proccessing(printArchiveStruct.viewXMin, printArchiveStruct.viewXMax, compressFlag, archiveSecondsInInterval, out currentOffsetStart, out currentOffsetStop, out localValuePointSeries, out localSetpointPointSeries, out localFlagSeries);
					}

					// Channel and setpoint selection for the printout come from Print's own
					// arrays, read under Print.lockPrint, not from the screen selection.
					lock (Print.lockPrint)
					{
						printArchiveStruct.channelEnabled = new byte[24];
						printArchiveStruct.setpointEnabled = new byte[24][];
						for (byte channelNumber = 0; channelNumber < 24; channelNumber++)
						{
							printArchiveStruct.channelEnabled[channelNumber] = Print.channelEnabled[channelNumber];
							printArchiveStruct.setpointEnabled[channelNumber] = new byte[4];
							for (byte setpointIndex = 0; setpointIndex < 4; setpointIndex++)
							{
								printArchiveStruct.setpointEnabled[channelNumber][setpointIndex] = Print.setpointEnabled[channelNumber][setpointIndex];
							}
						}
						printArchiveStruct.channelNumber = new byte[Print.channelNumber.Length];
						for (int c = 0; c < Print.channelNumber.Length; c++)
						{
							printArchiveStruct.channelNumber[c] = Print.channelNumber[c];
						}

						printArchiveStruct.orientationMode = applicationSettingStructInternal.OrientationMode;
						// Orientation 0 is portrait. Each orientation has fixed
						// printable-rectangle values, which are stored both in the print struct
						// and in Print.printRectangle.
						if (applicationSettingStructInternal.OrientationMode == 0)
						{
							Form6.SelfRef.printDocument1.DefaultPageSettings.Landscape = false;
							printArchiveStruct.printRectangle.X = Print.printRectangle.X = 354;
							printArchiveStruct.printRectangle.Y = Print.printRectangle.Y = 177;
							printArchiveStruct.printRectangle.Width = Print.printRectangle.Width = 1949;
							printArchiveStruct.printRectangle.Height = Print.printRectangle.Height = 3154;
						}
						else
						{
							Form6.SelfRef.printDocument1.DefaultPageSettings.Landscape = true;
							printArchiveStruct.printRectangle.X = Print.printRectangle.X = 354;
							printArchiveStruct.printRectangle.Y = Print.printRectangle.Y = 177;
							printArchiveStruct.printRectangle.Width = Print.printRectangle.Width = 2977;
							printArchiveStruct.printRectangle.Height = Print.printRectangle.Height = 2126;
						}

						CheckChannelParametrs(printArchiveStruct.channelEnabled, out printNormalizationFlag, out printArchiveStruct.yTitle, out printArchiveStruct.axisMaxValue, out printArchiveStruct.axisMinValue);
						flag = Print.PrintArchive(ref localValuePointSeries, ref localSetpointPointSeries, ref localFlagSeries, printArchiveStruct, out Print.printBitmap);
					}
					// Closes the wait screen and gives it up to 5 s to go before the preview or
					// message is shown.
					Interface.waitScreenThreadExit.Set();
					Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromSeconds(5));

					// PrintArchive returns 0 on success, and the preview form then gets the
					// bitmap.
					if (flag == 0)
					{
						Form1.SelfRef.BeginInvoke(new Interface.PreviewPrintFormShowDelegate(Interface.PreviewPrintFormShowInterface), Print.printBitmap);
					}
					else
					{
						Interface.MessageBoxFunc(Form1.SelfRef, "Ошибка печати, повторите попытку", "Внимание");
					}
				}
				else if (index == 8)
				{
					// Generic refresh, which the Find* threads set after changing their results.
					// It performs the same redraw as the flag branch.
					refreshEvent.Reset();
					lock (lockArchiveMode)
					{
						drawArchiveStruct.archiveMode = archiveMode;
					}

					lock (lockChartArchiveParametrs)
					{
						for (byte i = 0; i < 24; i++)
						{
							drawArchiveStruct.channelEnabled[i] = channelEnabled[i];
						}
						drawArchiveStruct.activeChannelIndex = archiveChannelIndex;
						drawArchiveStruct.activeFlagIndex = archiveFlagIndex;
						drawArchiveStruct.cursorDateTimePosition[0] = cursorDateTimePosition[0];
						drawArchiveStruct.cursorDateTimePosition[1] = cursorDateTimePosition[1];
					}
					Graph.DrawArchive(ref valuePointSeries, ref setpointPointSeries, ref flagSeries, drawArchiveStruct);
				}
			}
		}


		/// <summary>
		/// One-shot worker that recomputes the two cursor readings and the statistics between them
		/// for the positions in its RefreshCursorStruct. It copies the view state under its locks,
		/// then uses the aggregating CursorValue when the view is compressed and the snapping
		/// overload otherwise. It stores the results in cursorData and cursorIntervalData and sends
		/// them to the cursor form.
		/// </summary>
		public static void RefreshCursorThread(object obj)
		{
			#region Кэширование параметров графика
			refreshCursorThreadClose.Reset();
			RefreshCursorStruct cursorStruct = (RefreshCursorStruct)obj;

			System.Drawing.Rectangle chartAreaRectangle;
			byte cursorMode, compressFlag;
			int archiveSecondsInInterval;
			DateTime currentXMax, currentXMin;
			float currentYMax, currentYMin;
			byte[] channelEnabled;

			lock (Graph.lockChart)
			{
				chartAreaRectangle = Graph.chartAreaRectangle;
			}

			lock (lockChartArchiveParametrs)
			{
				// The locals shadow the static fields of the same names, so Main. is needed to
				// read the shared values. channelEnabled is copied element by element, so the
				// calculation never reads the shared array again.
				compressFlag = Main.compressFlag;
				cursorMode = Main.cursorMode;
				archiveSecondsInInterval = Main.archiveSecondsInInterval;
				currentXMax = Main.currentXMax;
				currentXMin = Main.currentXMin;
				currentYMax = Main.currentYMax;
				currentYMin = Main.currentYMin;
				channelEnabled = new byte[Main.channelEnabled.Length];
				for (int c = 0; c < Main.channelEnabled.Length; c++)
				{
					channelEnabled[c] = Main.channelEnabled[c];
				}
			}
			#endregion

			#region Если выбран режим обычного просмотра точек

			ChannelCursorData[] newChannelCursorData;
			CursorIntervalData newCursorIntervalData;

			// Compressed view: one cursor covers a whole column of samples, so values are
			// aggregated over a window of archiveSecondsInInterval seconds around it.
			if (compressFlag == 1)
			{
				CursorValue(cursorStruct.CursorDateTimePosition, cursorMode, archiveSecondsInInterval, channelEnabled, out newChannelCursorData, out newCursorIntervalData);
			}
			#endregion

				#region Если выбран режим умного просмотра
			else
			{
				// Uncompressed view: each cursor snaps to the nearest sample within Interval. The
				// snapped times replace the shared positions, and the cursors are redrawn on the
				// UI thread.
				CursorValue(cursorStruct.CursorDateTimePosition, channelEnabled, out newChannelCursorData, out newCursorIntervalData, out cursorStruct.CursorDateTimePosition);
				lock (lockChartArchiveParametrs)
				{
					cursorDateTimePosition[0] = cursorStruct.CursorDateTimePosition[0];
					cursorDateTimePosition[1] = cursorStruct.CursorDateTimePosition[1];
				}
				Form1.SelfRef.BeginInvoke(new Interface.DrawCursorDelegate(Interface.DrawCursorInterface), currentXMin, currentXMax, currentYMin, currentYMax, cursorStruct.CursorDateTimePosition, chartAreaRectangle).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
			}
			#endregion

			#region Отображение данных курсоров

			lock (lockCursorData)
			{
				// cursorData is filled by index rather than replaced, so it must already be an
				// array with two elements.
				cursorData[0] = newChannelCursorData[0];
				cursorData[1] = newChannelCursorData[1];
				cursorIntervalData = newCursorIntervalData;
			}

			Form4.SelfRef.BeginInvoke(new Interface.CursorDataDelegate(Interface.CursorDataInterface), newChannelCursorData, cursorStruct.CursorDateTimePosition, newCursorIntervalData).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
			// The cursor wait screen is released once the cursor form has been updated or the wait
			// has timed out, and the close event is set last.
			Interface.cursorWaitScreenThreadExit.Set();
			refreshCursorThreadClose.Set();
			#endregion
		}

		/// <summary>
		/// Searches the archive for the sample nearest a requested time, given as a DateTime
		/// argument. A neighbour within Interval becomes the result; otherwise the requested time
		/// itself is the result, as long as it lies inside the archive. The result goes into
		/// findParametrsStruct, and the chart is scrolled to centre it or, when the whole archive
		/// is shown, just repainted.
		/// </summary>
		public static void FindDateTimeThread(object obj)
		{
			#region Инициализация

			findThreadClose.Reset();
			DateTime datetime = (DateTime)obj;
			DateTime foundDatetime = datetime;
			byte resultFound = 0;
			System.Threading.ManualResetEvent[] allEvents = new System.Threading.ManualResetEvent[] { allThreadExit, findThreadExit };

			// Wait screen with a cancel button; the scan below ends early when findThreadExit is
			// set.
			Interface.WaitScreenThreadFunc(new Interface.WaitScreenStruct() { DescriptionText = "Поиск", ProcentText = string.Empty, CancelButtonShow = 1, FormHeight = 100 });
			DateTime currentXMin, currentXMax;

			lock (lockFindParametrs)
			{
				// The previous result is cleared and a repaint requested before scanning.
				findParametrsStruct.SuccessFindFlag = 0;
				findParametrsStruct.FindResultType = 0;
			}
			refreshEvent.Set();
			#endregion

			#region Определение по какому краю осуществлять поиск
			// The scan starts from the nearer end of the archive: for an archive spanning
			// 10:00–20:00, 11:00 is scanned from the start and 19:00 from the end.
			if (datetime - archiveStruct.DateTime[0] < archiveStruct.DateTime[archiveStruct.DateTime.Length - 1] - datetime)
			{
				// поиск с начала
				for (int i = 0; i < archiveStruct.DateTime.Length - 1; i++)
				{
					// Zero-timeout poll of the exit events between samples. allThreadExit leaves
					// without touching the wait screen, while findThreadExit also closes it.
					int index = System.Threading.WaitHandle.WaitAny(allEvents, TimeSpan.Zero);
					if (index == 0)
					{
						findThreadClose.Set();
						return;
					}
					else if (index == 1)
					{
						Interface.waitScreenThreadExit.Set();
						findThreadClose.Set();
						return;
					}

					// если дата найдена
					if (archiveStruct.DateTime[i] <= datetime && datetime <= archiveStruct.DateTime[i + 1])
					{
						// Inside the bracket [i, i+1] the nearer sample is taken, but only if it
						// lies within Interval seconds; otherwise foundDatetime stays the
						// requested time. With Interval 1, samples at 12:00:00 and 12:00:10 and a
						// request for 12:00:03, the nearer sample is 3 s away, so the result is
						// 12:00:03 itself.
						if (datetime - archiveStruct.DateTime[i] < archiveStruct.DateTime[i + 1] - datetime)
						{
							if ((datetime - archiveStruct.DateTime[i]).TotalSeconds <= archiveStruct.Interval)
							{
								foundDatetime = archiveStruct.DateTime[i];
								resultFound = 1;
							}
							else
							{
								resultFound = 1;
							}
						}
						else
						{
							if ((archiveStruct.DateTime[i + 1] - datetime).TotalSeconds <= archiveStruct.Interval)
							{
								foundDatetime = archiveStruct.DateTime[i + 1];
								resultFound = 1;
							}
							else
							{
								resultFound = 1;
							}
						}
						break;
					}
				}
			}
			else
			{
				// поиск с конца
				for (int i = archiveStruct.DateTime.Length - 1; i >= 1; i--)
				{
					// если дата найдена
					if (archiveStruct.DateTime[i - 1] <= datetime && datetime <= archiveStruct.DateTime[i])
					{
						// Mirror of the forward case on the bracket [i-1, i].
						if (datetime - archiveStruct.DateTime[i - 1] < archiveStruct.DateTime[i] - datetime)
						{
							if ((datetime - archiveStruct.DateTime[i - 1]).TotalSeconds <= archiveStruct.Interval)
							{
								foundDatetime = archiveStruct.DateTime[i - 1];
								resultFound = 1;
							}
							else
							{
								resultFound = 1;
							}
						}
						else
						{
							if ((archiveStruct.DateTime[i] - datetime).TotalSeconds <= archiveStruct.Interval)
							{
								foundDatetime = archiveStruct.DateTime[i];
								resultFound = 1;
							}
							else
							{
								resultFound = 1;
							}
						}
						break;
					}
				}
			}
			#endregion

			#region Если дата найдена
			if (resultFound == 1)
			{
				lock (lockFindParametrs)
				{
					findParametrsStruct.SuccessFindFlag = 1;
					findParametrsStruct.FindResultType = 0;
					findParametrsStruct.FindDateTime = foundDatetime;
				}

				lock (lockChartArchiveParametrs)
				{
					currentXMin = Main.currentXMin;
					currentXMax = Main.currentXMax;
				}
				TimeSpan span = currentXMax - currentXMin;
				double currentSeconds = span.TotalSeconds;
				DateTime localXMin, localXMax;

				#region Если нужно провести прокрутку необходимо сделать так, чтобы прокрутка не выходила за пределы доступной области
				// When the view is zoomed, it is centred on the result and keeps its width,
				// clamped at the archive ends as in the x-scroll branch: a 600 s view and a result
				// at 12:00:00 give 11:55:00–12:05:00. DrawEventThread applies the new range
				// through xscrollEvent. With the whole archive shown there is nothing to scroll,
				// so only a repaint is requested.
				if (currentXMin != archiveStruct.DateTime[0] || currentXMax != archiveStruct.DateTime[archiveStruct.DateTime.Length - 1])
				{
					localXMin = foundDatetime.Subtract(TimeSpan.FromSeconds(currentSeconds / 2.0));
					localXMax = foundDatetime.AddSeconds(currentSeconds / 2.0);

					if (localXMin < archiveStruct.DateTime[0])
					{
						localXMin = archiveStruct.DateTime[0];
						localXMax = localXMin.AddSeconds(currentSeconds);
					}
					else if (localXMax > archiveStruct.DateTime[archiveStruct.DateTime.Length - 1])
					{
						localXMax = archiveStruct.DateTime[archiveStruct.DateTime.Length - 1];
						localXMin = localXMax.Subtract(TimeSpan.FromSeconds(currentSeconds));
					}
					lock (lockChartArchiveParametrs)
					{
						newXMin = localXMin;
						newXMax = localXMax;
					}
					xscrollEvent.Set();
				}
				else
				{
					refreshEvent.Set();
				}
				#endregion

				Interface.waitScreenThreadExit.Set();
			}
			#endregion

				#region Если дата не найдена
			else
			{
				// No bracket means the time lies outside the archive. The wait screen is closed,
				// with up to 5 s to finish, before the message is shown.
				Interface.waitScreenThreadExit.Set();
				Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromSeconds(5));
				Interface.MessageBoxFunc(Form1.SelfRef, "Значение даты/времени не найдено", "Внимание");
			}
			#endregion

			findThreadClose.Set();
		}

		/// <summary>
		/// Finds the next sample whose value on one channel lies within Deviation of a target,
		/// scanning in the requested direction. A repeated identical search resumes one step past
		/// the previous hit, so each call moves on to the next match. A hit is brought into view as
		/// in FindDateTimeThread.
		/// </summary>
		public static void FindValueThread(object obj)
		{
			#region Инициализация
			findThreadClose.Reset();
			FindValueOrEventStruct findValue = (FindValueOrEventStruct)obj;

			System.Threading.ManualResetEvent[] allEvents = new System.Threading.ManualResetEvent[] { allThreadExit, findThreadExit };
			byte resultFoundFlag = 0;

			Interface.WaitScreenThreadFunc(new Interface.WaitScreenStruct() { DescriptionText = "Поиск", ProcentText = string.Empty, CancelButtonShow = 1, FormHeight = 100 });

			int currentOffset;
			lock (lockFindParametrs)
			{
				findParametrsStruct.SuccessFindFlag = 0;
				findParametrsStruct.FindResultType = 1;
			}
			refreshEvent.Set();

			lock (lockFindParametrs)
			{
				// A request that differs from the stored FindValueChannelIndex,
				// FindValueResultDirection, Deviation or Value starts at the first or last sample.
				// Otherwise the search resumes one step past the last hit and wraps at the ends;
				// going forward from the last index restarts at 0.
				if (findValue.ChannelIndex != findParametrsStruct.FindValueChannelIndex || findValue.Direction != findParametrsStruct.FindValueResultDirection || findValue.Deviation != findParametrsStruct.Deviation || findValue.Value != findParametrsStruct.Value)
				{
					if (findValue.Direction == 0)
					{
						findParametrsStruct.FindValueResultOffset = 0;
					}
					else
					{
						findParametrsStruct.FindValueResultOffset = archiveStruct.DateTime.Length - 1;
					}
				}
				else
				{
					if (findValue.Direction == 0)
					{
						// ищу в направлении вперед
						if (findParametrsStruct.FindValueResultOffset >= (archiveStruct.DateTime.Length - 1))
						{
							findParametrsStruct.FindValueResultOffset = 0;
						}
						else
						{
							findParametrsStruct.FindValueResultOffset++;
						}
					}
					else
					{
						// ищу в направлении назад
						if (findParametrsStruct.FindValueResultOffset <= 0)
						{
							findParametrsStruct.FindValueResultOffset = archiveStruct.DateTime.Length - 1;
						}
						else
						{
							findParametrsStruct.FindValueResultOffset--;
						}
					}
				}
				currentOffset = findParametrsStruct.FindValueResultOffset;
			}
			#endregion

			#region Поиск
			if (findValue.Direction == 0)
			{
				// поиск в прямом направлении
				for (int i = currentOffset; i < archiveStruct.DateTime.Length; i++)
				{
					int index = System.Threading.WaitHandle.WaitAny(allEvents, TimeSpan.Zero);
					if (index == 0)
					{
						findThreadClose.Set();
						return;
					}
					else if (index == 1)
					{
						Interface.waitScreenThreadExit.Set();
						findThreadClose.Set();
						return;
					}
					else
					{
						// A match needs |value - target| <= Deviation and a status of 0..2: a
						// target of 50 with deviation 0.5 accepts 49.6 but not 50.6.
						if (Math.Abs(archiveStruct.ChannelStructs[findValue.ChannelIndex].Value[i] - findValue.Value) <= findValue.Deviation &&
							archiveStruct.ChannelStructs[findValue.ChannelIndex].Status[i] <= 2)
						{
							currentOffset = i;
							resultFoundFlag = 1;
							break;
						}
					}
				}
			}
			else
			{
				// поиск в обратном направлении
				for (int i = currentOffset; i >= 0; i--)
				{
					int index = System.Threading.WaitHandle.WaitAny(allEvents, TimeSpan.Zero);
					if (index == 0)
					{
						findThreadClose.Set();
						return;
					}
					else if (index == 1)
					{
						Interface.waitScreenThreadExit.Set();
						findThreadClose.Set();
						return;
					}
					else
					{
						if (Math.Abs(archiveStruct.ChannelStructs[findValue.ChannelIndex].Value[i] - findValue.Value) <= findValue.Deviation && 
							archiveStruct.ChannelStructs[findValue.ChannelIndex].Status[i] <= 2)
						{
							currentOffset = i;
							resultFoundFlag = 1;
							break;
						}
					}
				}
			}
			#endregion

			#region Если значение найдено
			// Stores the hit together with the search that found it, which the next call compares
			// against.
			if (resultFoundFlag == 1)
			{
				lock (lockFindParametrs)
				{
					findParametrsStruct.SuccessFindFlag = 1;
					findParametrsStruct.FindResultType = 1;
					findParametrsStruct.FindValueResultOffset = currentOffset;
					findParametrsStruct.FindValueResultChannelIndex = findValue.ChannelIndex;
					findParametrsStruct.FindValueResultValue = findValue.Value;
					findParametrsStruct.FindValueResultDeviation = findValue.Deviation;
					findParametrsStruct.FindValueResultDirection = findValue.Direction;
				}

				DateTime localDatetime = archiveStruct.DateTime[currentOffset];
				DateTime currentXMin;
				DateTime currentXMax;
				lock (lockChartArchiveParametrs)
				{
					currentXMin = Main.currentXMin;
					currentXMax = Main.currentXMax;
				}

				TimeSpan span = currentXMax - currentXMin;
				double currentSeconds = span.TotalSeconds;
				DateTime localXMin, localXMax;

				#region Если нужно провести прокрутку необходимо сделать так, чтобы прокрутка не выходила за пределы доступной области
				// Scrolls or repaints exactly as the date search does.
				if (currentXMin != archiveStruct.DateTime[0] || currentXMax != archiveStruct.DateTime[archiveStruct.DateTime.Length - 1])
				{
					localXMin = localDatetime.Subtract(TimeSpan.FromSeconds(currentSeconds / 2.0));
					localXMax = localDatetime.AddSeconds(currentSeconds / 2.0);

					if (localXMin < archiveStruct.DateTime[0])
					{
						localXMin = archiveStruct.DateTime[0];
						localXMax = localXMin.AddSeconds(currentSeconds);
					}
					else if (localXMax > archiveStruct.DateTime[archiveStruct.DateTime.Length - 1])
					{
						localXMax = archiveStruct.DateTime[archiveStruct.DateTime.Length - 1];
						localXMin = localXMax.Subtract(TimeSpan.FromSeconds(currentSeconds));
					}
					lock (lockChartArchiveParametrs)
					{
						newXMin = localXMin;
						newXMax = localXMax;
					}
					xscrollEvent.Set();
				}
				else
				{
					refreshEvent.Set();
				}
				#endregion

				Interface.waitScreenThreadExit.Set();
			}
			#endregion

				#region Если значение не найдено
			else
			{
				Interface.waitScreenThreadExit.Set();
				Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromSeconds(5));
				// No match before the archive end or start: the resume offset is reset to the
				// starting end of the chosen direction, so the next search starts over.
				if (findValue.Direction == 0)
				{
					lock (lockFindParametrs)
					{
						findParametrsStruct.FindValueResultOffset = 0;
					}
					Interface.MessageBoxFunc(Form1.SelfRef, "Поиск достиг конца архива", "Внимание");
				}
				else
				{
					lock (lockFindParametrs)
					{
						findParametrsStruct.FindValueResultOffset = archiveStruct.DateTime.Length - 1;
					}
					Interface.MessageBoxFunc(Form1.SelfRef, "Поиск достиг начала архива", "Внимание");
				}
			}
			#endregion
			findThreadClose.Set();
		}

		/// <summary>
		/// Finds the next sample where one channel shows a chosen status code or setpoint bit. It
		/// uses the same resume, wrap, cancel and scroll logic as FindValueThread, so repeated
		/// calls with the same channel, direction and event step past the previous hit.
		/// </summary>
		public static void FindEventThread(object obj)
		{
			#region Инициализация
			findThreadClose.Reset();
			FindValueOrEventStruct findEvent = (FindValueOrEventStruct)obj;

			System.Threading.ManualResetEvent[] allEvents = new System.Threading.ManualResetEvent[] { allThreadExit, findThreadExit };
			byte resultFoundFlag = 0;

			Interface.WaitScreenThreadFunc(new Interface.WaitScreenStruct() { DescriptionText = "Поиск", ProcentText = string.Empty, CancelButtonShow = 1, FormHeight = 100 });

			int currentOffset;
			lock (lockFindParametrs)
			{
				findParametrsStruct.SuccessFindFlag = 0;
				findParametrsStruct.FindResultType = 2;
			}
			refreshEvent.Set();
			lock (lockFindParametrs)
			{
				// Resume rule as in FindValueThread, keyed on channel, direction and event.
				if (findEvent.ChannelIndex != findParametrsStruct.FindEventChannelIndex || findEvent.Direction != findParametrsStruct.FindEventResultDirection || findEvent.Event != findParametrsStruct.FindEventResultEvent)
				{
					if (findEvent.Direction == 0)
					{
						// поиск в прямом направлении
						findParametrsStruct.FindEventResultOffset = 0;
					}
					else
					{
						// поиск в обратном направлении
						findParametrsStruct.FindEventResultOffset = archiveStruct.DateTime.Length - 1;
					}
				}
				else
				{
					if (findEvent.Direction == 0)
					{
						// ищу в направлении вперед
						if (findParametrsStruct.FindEventResultOffset >= (archiveStruct.DateTime.Length - 1))
						{
							findParametrsStruct.FindEventResultOffset = 0;
						}
						else
						{
							findParametrsStruct.FindEventResultOffset++;
						}
					}
					else
					{
						// ищу в направлении назад
						if (findParametrsStruct.FindEventResultOffset <= 0)
						{
							findParametrsStruct.FindEventResultOffset = archiveStruct.DateTime.Length - 1;
						}
						else
						{
							findParametrsStruct.FindEventResultOffset--;
						}
					}
				}
				currentOffset = findParametrsStruct.FindEventResultOffset;
			}
			#endregion

			#region Поиск
			#region Если FlagNone, FlagBreak, FlagRelease или FlagLost
			// Event 0..3 selects an exact status code through the switch below (0→2, 1→1, 2→3,
			// 3→4); any other Event is handled as a setpoint bit instead.
			if (findEvent.Event >= 0 && findEvent.Event <= 3)
			{
				byte code = 0;

				switch(findEvent.Event)
				{
					case 0:
						code = 2;
						break;
					case 1:
						code = 1;
						break;
					case 2:
						code = 3;
						break;
					case 3:
						code = 4;
						break;
				}

				// если FlagNone, FlagBreak, FlagRelease или FlagLost
				if (findEvent.Direction == 0)
				{
					// поиск в прямом направлении
					for (int i = currentOffset; i < archiveStruct.DateTime.Length; i++)
					{
						int index = System.Threading.WaitHandle.WaitAny(allEvents, TimeSpan.Zero);
						if (index == 0)
						{
							findThreadClose.Set();
							return;
						}
						else if (index == 1)
						{
							Interface.waitScreenThreadExit.Set();
							findThreadClose.Set();
							return;
						}
						else
						{
							if (archiveStruct.ChannelStructs[findEvent.ChannelIndex].Status[i] == code)
							{
								currentOffset = i;
								resultFoundFlag = 1;
								break;
							}
						}
					}
				}
				else
				{
					// поиск в обратном направлении
					for (int i = currentOffset; i >= 0; i--)
					{
						int index = System.Threading.WaitHandle.WaitAny(allEvents, TimeSpan.Zero);
						if (index == 0)
						{
							findThreadClose.Set();
							return;
						}
						else if (index == 1)
						{
							Interface.waitScreenThreadExit.Set();
							findThreadClose.Set();
							return;
						}

						if (archiveStruct.ChannelStructs[findEvent.ChannelIndex].Status[i] == code)
						{
							currentOffset = i;
							resultFoundFlag = 1;
							break;
						}
					}
				}
			}
			#endregion

			#region Если один из четырех установок
			else
			{
				// Setpoint events map to a bit of SetpointValue: Event 4 tests mask 1 and Event 6
				// tests mask 4. Any sample with that bit set matches.
				byte code = (byte)(1 << (findEvent.Event - 4));

				if (findEvent.Direction == 0)
				{
					// поиск в прямом направлении
					for (int i = currentOffset; i < archiveStruct.DateTime.Length; i++)
					{
						int index = System.Threading.WaitHandle.WaitAny(allEvents, TimeSpan.Zero);
						if (index == 0)
						{
							findThreadClose.Set();
							return;
						}
						else if (index == 1)
						{
							Interface.waitScreenThreadExit.Set();
							findThreadClose.Set();
							return;
						}
						else
						{
							if ((archiveStruct.ChannelStructs[findEvent.ChannelIndex].SetpointValue[i] & code) > 0)
							{
								currentOffset = i;
								resultFoundFlag = 1;
								break;
							}
						}
					}
				}
				else
				{
					// поиск в обратном направлении
					for (int i = currentOffset; i >= 0; i--)
					{
						int index = System.Threading.WaitHandle.WaitAny(allEvents, TimeSpan.Zero);
						if (index == 0)
						{
							findThreadClose.Set();
							return;
						}
						else if (index == 1)
						{
							Interface.waitScreenThreadExit.Set();
							findThreadClose.Set();
							return;
						}
						else
						{
							if ((archiveStruct.ChannelStructs[findEvent.ChannelIndex].SetpointValue[i] & code) > 0)
							{
								currentOffset = i;
								resultFoundFlag = 1;
								break;
							}
						}
					}
				}
			}
			#endregion
			#endregion

			#region Если значение найдено
			if (resultFoundFlag == 1)
			{
				lock (lockFindParametrs)
				{
					findParametrsStruct.SuccessFindFlag = 1;
					findParametrsStruct.FindResultType = 2;
					findParametrsStruct.FindEventResultOffset = currentOffset;
					findParametrsStruct.FindEventResultChannelIndex = findEvent.ChannelIndex;
					findParametrsStruct.FindEventResultDirection = findEvent.Direction;
					findParametrsStruct.FindEventResultEvent = findEvent.Event;
				}

				DateTime localDatetime = archiveStruct.DateTime[currentOffset];
				DateTime currentXMin;
				DateTime currentXMax;
				lock (lockChartArchiveParametrs)
				{
					currentXMin = Main.currentXMin;
					currentXMax = Main.currentXMax;
				}

				TimeSpan span = currentXMax - currentXMin;
				double currentSeconds = span.TotalSeconds;
				DateTime localXMin, localXMax;

				#region Если нужно провести прокрутку необходимо сделать так, чтобы прокрутка не выходила за пределы доступной области
				if (currentXMin != archiveStruct.DateTime[0] || currentXMax != archiveStruct.DateTime[archiveStruct.DateTime.Length - 1])
				{
					localXMin = localDatetime.Subtract(TimeSpan.FromSeconds(currentSeconds / 2.0));
					localXMax = localDatetime.AddSeconds(currentSeconds / 2.0);

					if (localXMin < archiveStruct.DateTime[0])
					{
						localXMin = archiveStruct.DateTime[0];
						localXMax = localXMin.AddSeconds(currentSeconds);
					}
					else if (localXMax > archiveStruct.DateTime[archiveStruct.DateTime.Length - 1])
					{
						localXMax = archiveStruct.DateTime[archiveStruct.DateTime.Length - 1];
						localXMin = localXMax.Subtract(TimeSpan.FromSeconds(currentSeconds));
					}
					lock (lockChartArchiveParametrs)
					{
						newXMin = localXMin;
						newXMax = localXMax;
					}
					xscrollEvent.Set();
				}
				else
				{
					refreshEvent.Set();
				}
				#endregion

				Interface.waitScreenThreadExit.Set();
			}
			#endregion

				#region Если значение не найдено
			else
			{
				Interface.waitScreenThreadExit.Set();
				Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromSeconds(5));
				if (findEvent.Direction == 0)
				{
					lock (lockFindParametrs)
					{
						findParametrsStruct.FindEventResultOffset = 0;
					}
					Interface.MessageBoxFunc(Form1.SelfRef, "Поиск достиг конца архива", "Внимание");
				}
				else
				{
					lock (lockFindParametrs)
					{
						findParametrsStruct.FindEventResultOffset = archiveStruct.DateTime.Length - 1;
					}
					Interface.MessageBoxFunc(Form1.SelfRef, "Поиск достиг начала архива", "Внимание");
				}
			}
			#endregion
			findThreadClose.Set();
		}
		#endregion
		#region Однопоточные функции

		/// <summary>
		/// Returns in filePath the part of fileName up to and including the last separator, and
		/// returns true. With no separator, filePath stays empty and the result is false. Both '\'
		/// and the platform separator are accepted, so C:\data\a.arc gives C:\data\.
		/// </summary>
		public static bool GetFilePath(string fileName, out string filePath)
		{
			filePath = string.Empty;

			for (int i = fileName.Length - 1; i >= 0; i--)
			{
				if (fileName[i] == '\\' || fileName[i] == System.IO.Path.DirectorySeparatorChar)
				{
					for (int j = 0; j < i + 1; j++)
					{
						filePath += fileName[j];
					}

					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Aggregating variant, used when the view is compressed. For each cursor it reads the
		/// samples within half of archiveSecondsInInterval on either side and reduces them per
		/// channel as mode selects. It then computes mean, max and min for every channel over the
		/// samples between the two cursors.
		/// </summary>
		public static void CursorValue(DateTime[] cursorDateTimePosition, byte mode, int archiveSecondsInInterval, byte[] channelEnabled, out ChannelCursorData[] cursorData, out CursorIntervalData cursorIntervalData)
		{
			#region Инициализация

			cursorData = new ChannelCursorData[2];
			cursorIntervalData = new CursorIntervalData();
			cursorIntervalData.Mean = new double[archiveStruct.ChannelCount];
			cursorIntervalData.Min = new float[archiveStruct.ChannelCount];
			cursorIntervalData.Max = new float[archiveStruct.ChannelCount];
			cursorIntervalData.ChannelNumber = new byte[archiveStruct.ChannelCount];
			cursorIntervalData.EmptyFlag = new byte[archiveStruct.ChannelCount];
			#endregion

			#region Парсинг курсоров
			for (byte i = 0; i < 2; i++)
			{
				cursorData[i] = new ChannelCursorData();
				cursorData[i].ChannelNumber = new byte[archiveStruct.ChannelCount];
				cursorData[i].EmptyFlag = new byte[archiveStruct.ChannelCount];
				cursorData[i].ValueName = new string[archiveStruct.ChannelCount];
				cursorData[i].Value = new float[archiveStruct.ChannelCount];
				cursorData[i].Description = new string[archiveStruct.ChannelCount];

				// Defaults for every channel before the window scan fills in values and flags.
				for (byte j = 0; j < archiveStruct.ChannelCount; j++)
				{
					cursorData[i].Description[j] = string.Empty;
					cursorData[i].ChannelNumber[j] = archiveStruct.ChannelStructs[j].ChannelNumber;
					cursorData[i].ValueName[j] = archiveStruct.ChannelStructs[j].ValueName;
				}

				DateTime startDateTime, stopDateTime;
				// Window around the cursor: with 6 s per column, a cursor at 12:00:10 covers
				// 12:00:07–12:00:13 inclusive.
				startDateTime = cursorDateTimePosition[i].Subtract(TimeSpan.FromSeconds(archiveSecondsInInterval / 2.0));
				stopDateTime = cursorDateTimePosition[i].AddSeconds(archiveSecondsInInterval / 2.0);

				if (mode == 0 || mode == 1)
				{
					#region Если выбран режим нахождения максимума/минимума в группе точек

					float[] maxValue = new float[archiveStruct.ChannelCount];
					float[] minValue = new float[archiveStruct.ChannelCount];
					int[] counter = new int[archiveStruct.ChannelCount];

					for (byte j = 0; j < archiveStruct.ChannelCount; j++)
					{
						maxValue[j] = float.MaxValue;
						minValue[j] = float.MinValue;
						counter[j] = 0;
					}

					for (int j = 0; j < archiveStruct.DateTime.Length; j++)
					{
						if (archiveStruct.DateTime[j] >= startDateTime && archiveStruct.DateTime[j] <= stopDateTime)
						{
							for (byte b = 0; b < archiveStruct.ChannelCount; b++)
							{
								if (channelEnabled[archiveStruct.ChannelStructs[b].ChannelNumber] == 1)
								{
									if (archiveStruct.ChannelStructs[b].Status[j] >= 0 && archiveStruct.ChannelStructs[b].Status[j] <= 2)
									{
										if (archiveStruct.ChannelStructs[b].Value[j] > minValue[b])
										{
											minValue[b] = archiveStruct.ChannelStructs[b].Value[j];
										}

										if (archiveStruct.ChannelStructs[b].Value[j] < maxValue[b])
										{
											maxValue[b] = archiveStruct.ChannelStructs[b].Value[j];
										}

										counter[b]++;
									}
								}
								else
								{
									counter[b] = -1;
								}
							}
						}
						else if (archiveStruct.DateTime[j] > stopDateTime)
						{
							break;
						}
					}

					for (byte b = 0; b < archiveStruct.ChannelCount; b++)
					{
						if (counter[b] == -1)
						{
							cursorData[i].Description[b] = "выключен";
							cursorData[i].EmptyFlag[b] = 1;
						}
						else if (counter[b] == 0)
						{
							cursorData[i].Description[b] = string.Empty;
							cursorData[i].EmptyFlag[b] = 1;
						}
						else
						{
							cursorData[i].Description[b] = string.Empty;
							cursorData[i].EmptyFlag[b] = 0;
							cursorData[i].ValueName[b] = archiveStruct.ChannelStructs[b].ValueName;
							if (mode == 0)
							{
								cursorData[i].Value[b] = minValue[b];
							}
							else
							{
								cursorData[i].Value[b] = maxValue[b];
							}
						}
					}
					#endregion
				}
				else
				{
					#region Если выбран режим нахождения среднего в группе точек

					// Average mode: sums the usable samples (status 0..2) of the enabled channels
					// in the window.
					double[] valueSum = new double[archiveStruct.ChannelCount];
					int[] counter = new int[archiveStruct.ChannelCount];

					for (byte j = 0; j < archiveStruct.ChannelCount; j++)
					{
						valueSum[j] = 0.0f;
						counter[j] = 0;
					}

					for (int j = 0; j < archiveStruct.DateTime.Length; j++)
					{
						if (archiveStruct.DateTime[j] >= startDateTime && archiveStruct.DateTime[j] <= stopDateTime)
						{
							for (byte b = 0; b < archiveStruct.ChannelCount; b++)
							{
								if (channelEnabled[archiveStruct.ChannelStructs[b].ChannelNumber] == 1)
								{
									if (archiveStruct.ChannelStructs[b].Status[j] >= 0 && archiveStruct.ChannelStructs[b].Status[j] <= 2)
									{
										valueSum[b] += archiveStruct.ChannelStructs[b].Value[j];
										counter[b]++;
									}
								}
								else
								{
									counter[b] = -1;
								}
							}
						}
						else if (archiveStruct.DateTime[j] > stopDateTime)
						{
							break;
						}
					}

					// A hidden channel whose window held samples ends with a counter of -1 and is
					// marked "выключен". A count of 0 gives an empty reading. Otherwise the value
					// is the plain mean, so 10, 11 and 15 give 12.
					for (byte b = 0; b < archiveStruct.ChannelCount; b++)
					{
						if (counter[b] == -1)
						{
							cursorData[i].Description[b] = "выключен";
							cursorData[i].EmptyFlag[b] = 1;
						}
						else if (counter[b] == 0)
						{
							cursorData[i].Description[b] = string.Empty;
							cursorData[i].EmptyFlag[b] = 1;
						}
						else
						{
							cursorData[i].EmptyFlag[b] = 0;
							cursorData[i].Value[b] = (float)(valueSum[b] / (float)counter[b]);
							cursorData[i].ValueName[b] = archiveStruct.ChannelStructs[b].ValueName;
						}
					}
					#endregion
				}
			}
			#endregion

			#region Парсинг интервала курсоров

			// Interval statistics ignore channel visibility and take every sample with status 0..2
			// between the cursors.
			uint[] counter2 = new uint[archiveStruct.ChannelCount];

			for (int b = 0; b < archiveStruct.ChannelCount; b++)
			{
				cursorIntervalData.Mean[b] = 0.0;
				counter2[b] = 0;
				cursorIntervalData.Max[b] = float.MinValue;
				cursorIntervalData.Min[b] = float.MaxValue;
				cursorIntervalData.ChannelNumber[b] = archiveStruct.ChannelStructs[b].ChannelNumber;
				cursorIntervalData.EmptyFlag[b] = 1;
			}

			DateTime localStartDateTime, localStopDateTime;
			// The cursors may be in either order; the earlier one becomes the start.
			if (cursorDateTimePosition[0] < cursorDateTimePosition[1])
			{
				localStartDateTime = cursorDateTimePosition[0];
				localStopDateTime = cursorDateTimePosition[1];
			}
			else
			{
				localStartDateTime = cursorDateTimePosition[1];
				localStopDateTime = cursorDateTimePosition[0];
			}

			for (int j = 0; j < archiveStruct.DateTime.Length; j++)
			{
				if (archiveStruct.DateTime[j] >= localStartDateTime && archiveStruct.DateTime[j] <= localStopDateTime)
				{
					for (int b = 0; b < archiveStruct.ChannelCount; b++)
					{
						if (archiveStruct.ChannelStructs[b].Status[j] >= 0 && archiveStruct.ChannelStructs[b].Status[j] <= 2)
						{
							cursorIntervalData.Mean[b] += archiveStruct.ChannelStructs[b].Value[j];
							counter2[b]++;

							if (archiveStruct.ChannelStructs[b].Value[j] > cursorIntervalData.Max[b])
							{
								cursorIntervalData.Max[b] = archiveStruct.ChannelStructs[b].Value[j];
							}

							if (archiveStruct.ChannelStructs[b].Value[j] < cursorIntervalData.Min[b])
							{
								cursorIntervalData.Min[b] = archiveStruct.ChannelStructs[b].Value[j];
							}
						}
					}
				}
				else if (archiveStruct.DateTime[j] > localStopDateTime)
				{
					break;
				}
			}

			// Mean is the sum divided by the count: samples 2, 4 and 9 give 5, with Max 9 and Min
			// 2. With no sample, all three are set to 0 in place of the float.MaxValue and
			// float.MinValue seeds.
			for (int b = 0; b < archiveStruct.ChannelCount; b++)
			{
				if (counter2[b] > 0)
				{
					cursorIntervalData.Mean[b] = cursorIntervalData.Mean[b] / counter2[b];
					cursorIntervalData.EmptyFlag[b] = 0;
				}
				else
				{
					cursorIntervalData.Mean[b] = cursorIntervalData.Min[b] = cursorIntervalData.Max[b] = 0f;
					cursorIntervalData.EmptyFlag[b] = 1;
				}
			}
			#endregion
		}

		/// <summary>
		/// Snapping variant, used when every sample is drawn. Each cursor moves to the nearest
		/// sample within Interval seconds and takes that sample's values, and the adjusted times
		/// are returned in newCursorDateTimePosition. The interval statistics are computed as in
		/// the other overload, from the original positions.
		/// </summary>
		public static void CursorValue(DateTime[] cursorDateTimePosition, byte[] channelEnabled, out ChannelCursorData[] cursorData, out CursorIntervalData cursorIntervalData, out DateTime[] newCursorDateTimePosition)
		{
			#region Инициализация

			cursorData = new ChannelCursorData[2];
			cursorIntervalData = new CursorIntervalData();
			cursorIntervalData.Mean = new double[archiveStruct.ChannelCount];
			cursorIntervalData.Min = new float[archiveStruct.ChannelCount];
			cursorIntervalData.Max = new float[archiveStruct.ChannelCount];
			cursorIntervalData.ChannelNumber = new byte[archiveStruct.ChannelCount];
			cursorIntervalData.EmptyFlag = new byte[archiveStruct.ChannelCount];
			// Starts as a copy of the input, so a cursor that finds no sample keeps its position.
			newCursorDateTimePosition = new DateTime[] { cursorDateTimePosition[0], cursorDateTimePosition[1] };
			#endregion

			#region Парсинг курсоров

			for (byte i = 0; i < 2; i++)
			{
				cursorData[i] = new ChannelCursorData();
				cursorData[i].ChannelNumber = new byte[archiveStruct.ChannelCount];
				cursorData[i].EmptyFlag = new byte[archiveStruct.ChannelCount];
				cursorData[i].ValueName = new string[archiveStruct.ChannelCount];
				cursorData[i].Value = new float[archiveStruct.ChannelCount];
				cursorData[i].Description = new string[archiveStruct.ChannelCount];

				for (byte j = 0; j < archiveStruct.ChannelCount; j++)
				{
					cursorData[i].Description[j] = string.Empty;
					cursorData[i].ChannelNumber[j] = archiveStruct.ChannelStructs[j].ChannelNumber;
					cursorData[i].ValueName[j] = archiveStruct.ChannelStructs[j].ValueName;
				}

				int localOffset = -1;
				double a = (cursorDateTimePosition[i] - archiveStruct.DateTime[0]).TotalSeconds;
				double b = (archiveStruct.DateTime[archiveStruct.DateTime.Length - 1] - cursorDateTimePosition[i]).TotalSeconds;
				// The scan starts from the nearer end of the archive, as in FindDateTimeThread.
				if (a < b)
				{
					// поиск точки с начала
					for (int j = 0; j < archiveStruct.DateTime.Length - 1; j++)
					{
						if (cursorDateTimePosition[i] >= archiveStruct.DateTime[j] && cursorDateTimePosition[i] <= archiveStruct.DateTime[j + 1])
						{
							a = (cursorDateTimePosition[i] - archiveStruct.DateTime[j]).TotalSeconds;
							b = (archiveStruct.DateTime[j + 1] - cursorDateTimePosition[i]).TotalSeconds;
							// The nearer neighbour wins, but only within Interval. The outer break
							// ends the scan once the bracket is found, even when neither neighbour
							// qualifies, leaving localOffset at -1. With Interval 1 and samples at
							// 12:00:00 and 12:00:01, a cursor at 12:00:00.7 snaps to 12:00:01.
							if (a < b)
							{
								if (a <= archiveStruct.Interval)
								{
									localOffset = j;
									break;
								}
							}
							else
							{
								if (b <= archiveStruct.Interval)
								{
									localOffset = j + 1;
									break;
								}
							}
							break;
						}
					}
				}
				else
				{
					// поиск точки с конца
					for (int j = archiveStruct.DateTime.Length - 1; j >= 1; j--)
					{
						if (cursorDateTimePosition[i] >= archiveStruct.DateTime[j - 1] && cursorDateTimePosition[i] <= archiveStruct.DateTime[j])
						{
							a = (cursorDateTimePosition[i] - archiveStruct.DateTime[j - 1]).TotalSeconds;
							b = (archiveStruct.DateTime[j] - cursorDateTimePosition[i]).TotalSeconds;
							if (a < b)
							{
								if (a <= archiveStruct.Interval)
								{
									localOffset = j - 1;
									break;
								}
							}
							else
							{
								if (b <= archiveStruct.Interval)
								{
									localOffset = j;
									break;
								}
							}
							break;
						}
					}
				}

				// Snapped: hidden channels read "выключен", status 3 and 4 get their own text and
				// an empty flag, and status 0..2 gives the sample value.
				if (localOffset != -1)
				{
					newCursorDateTimePosition[i] = archiveStruct.DateTime[localOffset];
					for (byte j = 0; j < archiveStruct.ChannelCount; j++)
					{
						if (channelEnabled[archiveStruct.ChannelStructs[j].ChannelNumber] == 1)
						{
							if (archiveStruct.ChannelStructs[j].Status[localOffset] >= 0 && archiveStruct.ChannelStructs[j].Status[localOffset] <= 2)
							{
								cursorData[i].Description[j] = string.Empty;
								cursorData[i].EmptyFlag[j] = 0;
								cursorData[i].Value[j] = archiveStruct.ChannelStructs[j].Value[localOffset];
							}
							else if (archiveStruct.ChannelStructs[j].Status[localOffset] == 3)
							{
								cursorData[i].Description[j] = "обрыв";
								cursorData[i].EmptyFlag[j] = 1;
							}
							else if (archiveStruct.ChannelStructs[j].Status[localOffset] == 4)
							{
								cursorData[i].Description[j] = "потеря связи";
								cursorData[i].EmptyFlag[j] = 1;
							}
						}
						else
						{
							cursorData[i].Description[j] = "выключен";
							cursorData[i].EmptyFlag[j] = 1;
						}
					}
				}
				else
				{
					// No sample near the cursor: every channel is marked empty with "пустота".
					for (byte j = 0; j < archiveStruct.ChannelCount; j++)
					{
						cursorData[i].Description[j] = "пустота";
						cursorData[i].EmptyFlag[j] = 1;
					}
				}
			}
			#endregion

			#region Парсинг интервала курсоров

			uint[] counter = new uint[archiveStruct.ChannelCount];

			for (int i = 0; i < archiveStruct.ChannelCount; i++)
			{
				cursorIntervalData.Mean[i] = 0.0f;
				counter[i] = 0;
				cursorIntervalData.Max[i] = float.MinValue;
				cursorIntervalData.Min[i] = float.MaxValue;
				cursorIntervalData.ChannelNumber[i] = archiveStruct.ChannelStructs[i].ChannelNumber;
				cursorIntervalData.EmptyFlag[i] = 1;
			}

			DateTime localStartDateTime, localStopDateTime;
			if (cursorDateTimePosition[0] < cursorDateTimePosition[1])
			{
				localStartDateTime = cursorDateTimePosition[0];
				localStopDateTime = cursorDateTimePosition[1];
			}
			else
			{
				localStartDateTime = cursorDateTimePosition[1];
				localStopDateTime = cursorDateTimePosition[0];
			}

			for (int i = 0; i < archiveStruct.DateTime.Length; i++)
			{
				if (archiveStruct.DateTime[i] >= localStartDateTime && archiveStruct.DateTime[i] <= localStopDateTime)
				{
					for (int j = 0; j < archiveStruct.ChannelCount; j++)
					{
						if (archiveStruct.ChannelStructs[j].Status[i] >= 0 && archiveStruct.ChannelStructs[j].Status[i] <= 2)
						{
							cursorIntervalData.Mean[j] += archiveStruct.ChannelStructs[j].Value[i];
							counter[j]++;

							if (archiveStruct.ChannelStructs[j].Value[i] > cursorIntervalData.Max[j])
							{
								cursorIntervalData.Max[j] = archiveStruct.ChannelStructs[j].Value[i];
							}

							if (archiveStruct.ChannelStructs[j].Value[i] < cursorIntervalData.Min[j])
							{
								cursorIntervalData.Min[j] = archiveStruct.ChannelStructs[j].Value[i];
							}
						}
					}
				}
				else if (archiveStruct.DateTime[i] > localStopDateTime)
				{
					break;
				}
			}

			for (int i = 0; i < archiveStruct.ChannelCount; i++)
			{
				if (counter[i] > 0)
				{
					cursorIntervalData.Mean[i] = cursorIntervalData.Mean[i] / counter[i];
					cursorIntervalData.EmptyFlag[i] = 0;
				}
				else
				{
					cursorIntervalData.Mean[i] = cursorIntervalData.Min[i] = cursorIntervalData.Max[i] = 0f;
					cursorIntervalData.EmptyFlag[i] = 1;
				}
			}
			#endregion
		}

		/// <summary>
		/// Chooses the Y axis for the enabled channels. Real units are used only when all enabled
		/// channels share one TypePD, one ValueName and the same Min and Max; the axis then spans
		/// that Min..Max, and the title is built from the unit. In every other case, including no
		/// enabled channel at all, normalizationFlag is 1 and the axis is 0..1 with a generic
		/// title. Proccessing normalizes the series either way.
		/// </summary>
		public static void CheckChannelParametrs(byte[] channelEnabled, out byte normalizationFlag, out string yTitle, out float maxValue, out float minValue)
		{
			int minTypePD = int.MaxValue;
			int maxTypePD = int.MinValue;
			float largestMax = float.MinValue;
			float smallestMax = float.MaxValue;
			float largestMin = float.MinValue;
			float smallestMin = float.MaxValue;
			// Distinct unit names of the enabled channels; a name is added only if it is not
			// already in the list.
			System.Collections.Generic.List<string> valueNameList = new System.Collections.Generic.List<string>();

			for (byte i = 0; i < archiveStruct.ChannelCount; i++)
			{
				if (channelEnabled[archiveStruct.ChannelStructs[i].ChannelNumber] == 1)
				{
					if (archiveStruct.ChannelStructs[i].TypePD < minTypePD)
					{
						minTypePD = archiveStruct.ChannelStructs[i].TypePD;
					}
					if (archiveStruct.ChannelStructs[i].TypePD > maxTypePD)
					{
						maxTypePD = archiveStruct.ChannelStructs[i].TypePD;
					}
					// Tracking both the largest and the smallest Max (and Min) lets one comparison
					// tell whether all channels share the same limit.
					if (archiveStruct.ChannelStructs[i].Max > largestMax)
					{
						largestMax = archiveStruct.ChannelStructs[i].Max;
					}
					if (archiveStruct.ChannelStructs[i].Max < smallestMax)
					{
						smallestMax = archiveStruct.ChannelStructs[i].Max;
					}
					if (archiveStruct.ChannelStructs[i].Min > largestMin)
					{
						largestMin = archiveStruct.ChannelStructs[i].Min;
					}
					if (archiveStruct.ChannelStructs[i].Min < smallestMin)
					{
						smallestMin = archiveStruct.ChannelStructs[i].Min;
					}

					byte foundFlag = 0;
					for (byte j = 0; j < valueNameList.Count; j++)
					{
						if (archiveStruct.ChannelStructs[i].ValueName == valueNameList[j])
						{
							foundFlag = 1;
							break;
						}
					}
					if (foundFlag == 0)
					{
						valueNameList.Add(archiveStruct.ChannelStructs[i].ValueName);
					}
				}
			}

			if (valueNameList.Count == 0)
			{
				// если каналов нет
				normalizationFlag = 1;
				minValue = 0f;
				maxValue = 1f;
				yTitle = "Нормализованные значения каналов, у.е.";
			}
			else if (minTypePD != maxTypePD)
			{
				//	если типы ПД не одинаковы
				normalizationFlag = 1;
				minValue = 0f;
				maxValue = 1f;
				yTitle = "Нормализованные значения каналов, у.е.";
			}
			else if (valueNameList.Count > 1 || largestMax != smallestMax || largestMin != smallestMin)
			{
				// если хотя бы один из каналов имеет разное значение в названиях физических величин и/или Min/Max пределах
				normalizationFlag = 1;
				minValue = 0f;
				maxValue = 1f;
				yTitle = "Нормализованные значения каналов, у.е.";
			}
			else
			{
				// если все каналы одинаковы
				normalizationFlag = 0;
				// Shared limits, so two channels both set to 0..100 with unit °C give an axis of
				// 0..100 titled "T, °C".
				minValue = largestMin;
				maxValue = largestMax;

				// The unit picks a quantity symbol for the title; units not listed fall back to
				// "y, " plus the unit.
				if (valueNameList[0] == "°C")
				{
					yTitle = "T, °C";
				}
				else if (valueNameList[0] == "мВ")
				{
					yTitle = "V, мВ";
				}
				else if (valueNameList[0] == "мА")
				{
					yTitle = "I, мА";
				}
				else if (valueNameList[0] == "Ом")
				{
					yTitle = "R, Ом";
				}
				else if (valueNameList[0] == "мм" || valueNameList[0] == "см" || valueNameList[0] == "м" || valueNameList[0] == "км")
				{
					yTitle = "l, " + valueNameList[0];
				}
				else if (valueNameList[0] == "кв.мм" || valueNameList[0] == "кв.см" || valueNameList[0] == "кв.дм" || valueNameList[0] == "кв.м")
				{
					yTitle = "S, " + valueNameList[0];
				}
				else if (valueNameList[0] == "куб.мм" || valueNameList[0] == "куб.см" || valueNameList[0] == "мл" || valueNameList[0] == "л" || valueNameList[0] == "куб.дм" || valueNameList[0] == "куб.м")
				{
					yTitle = "V, " + valueNameList[0];
				}
				else if (valueNameList[0] == "г" || valueNameList[0] == "кг" || valueNameList[0] == "ц" || valueNameList[0] == "т")
				{
					yTitle = "m, " + valueNameList[0];
				}
				else if (valueNameList[0] == "Вт" || valueNameList[0] == "кВт" || valueNameList[0] == "МВт")
				{
					yTitle = "P, " + valueNameList[0];
				}
				else if (valueNameList[0] == "Кл")
				{
					yTitle = "q, " + valueNameList[0];
				}
				else if (valueNameList[0] == "Дж" || valueNameList[0] == "кДж")
				{
					yTitle = "A, " + valueNameList[0];
				}
				else if (valueNameList[0] == "°F")
				{
					yTitle = "T, " + valueNameList[0];
				}
				else if (valueNameList[0] == "Па" || valueNameList[0] == "кПа" || valueNameList[0] == "МПа" ||
				         valueNameList[0] == "атм" || valueNameList[0] == "ат" || valueNameList[0] == "мб" ||
				         valueNameList[0] == "бар" || valueNameList[0] == "гб" || valueNameList[0] == "кб")
				{
					yTitle = "P, " + valueNameList[0];
				}
				else if (valueNameList[0] == "См")
				{
					yTitle = "S, " + valueNameList[0];
				}
				else if (valueNameList[0] == "об/c" || valueNameList[0] == "об/мин")
				{
					yTitle = "v, " + valueNameList[0];
				}
				else if (valueNameList[0] == "рад/c" || valueNameList[0] == "рад/мин")
				{
					yTitle = "w, " + valueNameList[0];
				}
				else if (valueNameList[0] == "м/c" || valueNameList[0] == "км/с" || valueNameList[0] == "км/ч")
				{
					yTitle = "s, " + valueNameList[0];
				}
				else
				{
					yTitle = "y, " + valueNameList[0];
				}
			}
		}

		/// <summary>
		/// Validates and decodes a settings packet at startIndex. Return codes: 1 the buffer is too
		/// short for the marker, 2 marker mismatch, 3 the buffer is too short for the whole packet,
		/// 4 checksum mismatch, 5 no channels, 0 success. On a non-zero code the out struct may be
		/// empty or only partly filled.
		/// </summary>
		public static byte ParseSettingPacket(ref byte[] data, int startIndex, out PacketSettingStruct packetSettingStruct)
		{
			packetSettingStruct = new PacketSettingStruct();

			// проверка на достаточно длины
			if (startIndex + 4 > data.Length)
			{
				return 1;
			}

			// проверка на наличие маркера SYNC
			if (data[startIndex + 0] != 0x81 || data[startIndex + 1] != 0x55 || data[startIndex + 2] != 0x10 || data[startIndex + 3] != 0xFF)
			{
				return 2;
			}

			// проверка на достаточность длины пакета
			if (startIndex + 10 > data.Length)
			{
				return 3;
			}

			// проверка на достаточность длины пакета
			if (startIndex + 16 + 15 * data[startIndex + 9] > data.Length)
			{
				// The whole packet is 16 + 15 * N bytes, where N is the channel count at offset 9:
				// marker, serial, interval, count, three enable masks, state byte, one 15-byte
				// record per channel, then two checksum bytes. N = 2 needs 46 bytes from
				// startIndex.
				return 3;
			}

			// проверка CRC
			byte[] crc = GetCRC(ref data, startIndex, 14 + 15 * data[startIndex + 9]);
			// The checksum covers the 14 + 15 * N bytes before it and is stored in the byte order
			// GetCRC returns. With N = 2 it covers 44 bytes and sits at offsets 44 and 45.
			if (crc[0] != data[startIndex + 14 + 15 * data[startIndex + 9]] || crc[1] != data[startIndex + 15 + 15 * data[startIndex + 9]])
			{
				return 4;
			}

			// если все замечательно - то парсинг данных
			packetSettingStruct.PacketLength = 15 + 15 * data[startIndex + 9];
			// The serial number is stored big-endian, so bytes 00 00 01 02 give 258.
			packetSettingStruct.SerialNumber = (int)((data[startIndex + 4] << 24) + (data[startIndex + 5] << 16) + (data[startIndex + 6] << 8) + data[startIndex + 7]);
			packetSettingStruct.Interval = (data[startIndex + 8]);
			packetSettingStruct.ChannelCount = (data[startIndex + 9]);

			packetSettingStruct.ChannelEnabled = new byte[24];
			for (int i = 0; i < 8; i++)
			{
				// Byte 10 carries channels 16..23, byte 11 channels 8..15 and byte 12 channels
				// 0..7, with bit i for the i-th channel of each group; 0x05 in byte 12 enables
				// channels 0 and 2.
				if ((data[startIndex + 10] & (1 << i)) == (1 << i))
				{
					packetSettingStruct.ChannelEnabled[i + 16] = 1;
				}
				else
				{
					packetSettingStruct.ChannelEnabled[i + 16] = 0;
				}

				if ((data[startIndex + 11] & (1 << i)) == (1 << i))
				{
					packetSettingStruct.ChannelEnabled[i + 8] = 1;
				}
				else
				{
					packetSettingStruct.ChannelEnabled[i + 8] = 0;
				}

				if ((data[startIndex + 12] & (1 << i)) == (1 << i))
				{
					packetSettingStruct.ChannelEnabled[i] = 1;
				}
				else
				{
					packetSettingStruct.ChannelEnabled[i] = 0;
				}
			}

			packetSettingStruct.StateFlag = (data[startIndex + 13]);

			// если каналов >= 1
			if (packetSettingStruct.ChannelCount != 0)
			{
				ChannelParametrStruct[] newChannelParametrs = new ChannelParametrStruct[packetSettingStruct.ChannelCount];

				for (int i = 0; i < packetSettingStruct.ChannelCount; i++)
				{
					newChannelParametrs[i] = new ChannelParametrStruct();
					// Each channel record is 15 bytes: type at +0, Min at +1 and Max at +5 (floats
					// in GetFloat's byte order), and a six-byte unit name at +9.
					newChannelParametrs[i].TypePD = (data[startIndex + 14 + 15 * i]);
					newChannelParametrs[i].Min = (GetFloat(ref data, startIndex + 15 + 15 * i));
					newChannelParametrs[i].Max = (GetFloat(ref data, startIndex + 19 + 15 * i));

					string tempString = GetString(ref data, startIndex + 23 + 15 * i);
					// The unit name ends at the first space, which GetString also produces for
					// padding and unmapped bytes. ValueName stays null when the first character is
					// a space.
					for (int b = 0; b < tempString.Length; b++)
					{
						if (tempString[b] == ' ')
						{
							break;
						}

						newChannelParametrs[i].ValueName += tempString[b];
					}
				}
				packetSettingStruct.ChannelParametrs = newChannelParametrs;
			}
			else
			{
				// A packet with no channels passes the length and checksum checks but is still
				// reported as 5.
				return 5;
			}
			return 0;
		}

		/// <summary>
		/// Runs the same checks as the decoding overload and returns only the packet length, which
		/// lets the caller step over a packet without decoding it. Unlike that overload, a
		/// zero-channel packet returns 0 here with length 15.
		/// </summary>
		public static byte ParseSettingPacket(ref byte[] data, int startIndex, out int packetLength)
		{
			packetLength = 0;

			// проверка на достаточно длины
			if (startIndex + 4 > data.Length)
			{
				return 1;
			}

			// проверка на наличие маркера SYNC
			if (data[startIndex + 0] != 0x81 || data[startIndex + 1] != 0x55 || data[startIndex + 2] != 0x10 || data[startIndex + 3] != 0xFF)
			{
				return 2;
			}

			// проверка на достаточность длины пакета
			if (startIndex + 10 > data.Length)
			{
				return 3;
			}

			// проверка на достаточность длины пакета
			if (startIndex + 16 + 15 * data[startIndex + 9] > data.Length)
			{
				return 3;
			}

			// проверка CRC
			byte[] crc = GetCRC(ref data, startIndex, 14 + 15 * data[startIndex + 9]);
			if (crc[0] != data[startIndex + 14 + 15 * data[startIndex + 9]] || crc[1] != data[startIndex + 15 + 15 * data[startIndex + 9]])
			{
				return 4;
			}

			packetLength = 15 + 15 * data[startIndex + 9];
			return 0;
		}

		/// <summary>
		/// Validates and decodes a setpoint packet, with the same return codes as
		/// ParseSettingPacket. Layout: marker at 0..3, channel count N at 4, enable masks at 5..7,
		/// then a 17-byte record per channel from offset 8 and two checksum bytes, 10 + 17 * N
		/// bytes in all.
		/// </summary>
		public static byte ParseSetPointPacket(ref byte[] data, int startIndex, out PacketSetPointStruct packetSetPointStruct)
		{
			packetSetPointStruct = new PacketSetPointStruct();

			// проверка на достаточно длины
			if (startIndex + 4 > data.Length)
			{
				return 1;
			}

			// проверка на наличие маркера SYNC
			if (data[startIndex + 0] != 0x81 || data[startIndex + 1] != 0x55 || data[startIndex + 2] != 0x44 || data[startIndex + 3] != 0xFF)
			{
				return 2;
			}

			// проверка на достаточность длины пакета
			if (startIndex + 5 > data.Length)
			{
				return 3;
			}

			// проверка на достаточность длины пакета
			if (startIndex + 10 + (17 * data[startIndex + 4]) > data.Length)
			{
				// N = 2 needs 44 bytes, and the checksum covers the first 42.
				return 3;
			}

			// проверка CRC
			byte[] crc = GetCRC(ref data, startIndex, 8 + (17 * data[startIndex + 4]));
			if (crc[0] != data[startIndex + 8 + (17 * data[startIndex + 4])] || crc[1] != data[startIndex + 9 + (17 * data[startIndex + 4])])
			{
				return 4;
			}

			// если все замечательно - то парсинг данных
			packetSetPointStruct.PacketLength = 9 + (17 * data[startIndex + 4]);
			packetSetPointStruct.ChannelCount = (data[startIndex + 4]);

			packetSetPointStruct.ChannelEnabled = new byte[24];
			for (int i = 0; i < 8; i++)
			{
				if ((data[startIndex + 5] & (1 << i)) == (1 << i))
				{
					packetSetPointStruct.ChannelEnabled[i + 16] = 1;
				}
				else
				{
					packetSetPointStruct.ChannelEnabled[i + 16] = 0;
				}

				if ((data[startIndex + 6] & (1 << i)) == (1 << i))
				{
					packetSetPointStruct.ChannelEnabled[i + 8] = 1;
				}
				else
				{
					packetSetPointStruct.ChannelEnabled[i + 8] = 0;
				}

				if ((data[startIndex + 7] & (1 << i)) == (1 << i))
				{
					packetSetPointStruct.ChannelEnabled[i] = 1;
				}
				else
				{
					packetSetPointStruct.ChannelEnabled[i] = 0;
				}
			}

			// если каналов >= 1
			if (packetSetPointStruct.ChannelCount != 0)
			{
				packetSetPointStruct.SetPointValue = new float[packetSetPointStruct.ChannelCount][];
				packetSetPointStruct.SetPointEnabled = new byte[packetSetPointStruct.ChannelCount][];

				for (int i = 0; i < packetSetPointStruct.ChannelCount; i++)
				{
					packetSetPointStruct.SetPointValue[i] = new float[4];

					// Channel record: four limit floats at +0, +4, +8 and +12, and an enable byte
					// at +16 whose bits 0..3 give the four flags as 0 or 1. An enable byte of 0x0A
					// enables limits 1 and 3.
					packetSetPointStruct.SetPointValue[i][0] = GetFloat(ref data, startIndex + 8 + (17 * i));
					packetSetPointStruct.SetPointValue[i][1] = GetFloat(ref data, startIndex + 12 + (17 * i));
					packetSetPointStruct.SetPointValue[i][2] = GetFloat(ref data, startIndex + 16 + (17 * i));
					packetSetPointStruct.SetPointValue[i][3] = GetFloat(ref data, startIndex + 20 + (17 * i));

					packetSetPointStruct.SetPointEnabled[i] = new byte[4];

					packetSetPointStruct.SetPointEnabled[i][0] = (byte)(data[startIndex + 24 + (17 * i)] & (1 << 0));
					packetSetPointStruct.SetPointEnabled[i][1] = (byte)((data[startIndex + 24 + (17 * i)] & (1 << 1)) >> 1);
					packetSetPointStruct.SetPointEnabled[i][2] = (byte)((data[startIndex + 24 + (17 * i)] & (1 << 2)) >> 2);
					packetSetPointStruct.SetPointEnabled[i][3] = (byte)((data[startIndex + 24 + (17 * i)] & (1 << 3)) >> 3);
				}
			}
			else
			{
				return 5;
			}
			return 0;
		}

		public static byte ParseSetPointPacket(ref byte[] data, int startIndex, out int packetLength)
		{
			packetLength = 0;

			// проверка на достаточно длины
			if (startIndex + 4 > data.Length)
			{
				return 1;
			}

			// проверка на наличие маркера SYNC
			if (data[startIndex + 0] != 0x81 || data[startIndex + 1] != 0x55 || data[startIndex + 2] != 0x44 || data[startIndex + 3] != 0xFF)
			{
				return 2;
			}

			// проверка на достаточность длины пакета
			if (startIndex + 5 > data.Length)
			{
				return 3;
			}

			// проверка на достаточность длины пакета
			if (startIndex + 10 + (17 * data[startIndex + 4]) > data.Length)
			{
				return 3;
			}

			// проверка CRC
			byte[] crc = GetCRC(ref data, startIndex, 8 + (17 * data[startIndex + 4]));
			if (crc[0] != data[startIndex + 8 + (17 * data[startIndex + 4])] || crc[1] != data[startIndex + 9 + (17 * data[startIndex + 4])])
			{
				return 4;
			}

			// Length-only variant; a zero-channel packet gives length 9 and code 0 here, instead
			// of code 5.
			packetLength = 9 + (17 * data[startIndex + 4]);
			return 0;
		}

		/// <summary>
		/// Validates and decodes a data packet, with the same return codes. Layout: marker at 0..3,
		/// day 4, month 5, big-endian year at 6..7, hour 8, minute 9, second 10, channel count N at
		/// 11, then a 6-byte record per channel from offset 12 and two checksum bytes, 14 + 6 * N
		/// bytes in all.
		/// </summary>
		public static byte ParseDataStruct(ref byte[] data, int startIndex, out PacketDataStruct packetDataStruct)
		{
			packetDataStruct = new PacketDataStruct();

			// проверка на достаточно длины
			if (startIndex + 4 > data.Length)
			{
				return 1;
			}

			// проверка на наличие маркера SYNC
			if (data[startIndex + 0] != 0x82 || data[startIndex + 1] != 0x55 || data[startIndex + 2] != 0x20 || data[startIndex + 3] != 0xFF)
			{
				return 2;
			}

			// проверка на достаточность длины пакета
			if (startIndex + 12 > data.Length)
			{
				return 3;
			}

			// проверка на достаточность длины пакета
			if (startIndex + 14 + 6 * data[startIndex + 11] > data.Length)
			{
				// N = 3 needs 32 bytes; the checksum covers the first 30, and PacketLength becomes
				// 31.
				return 3;
			}

			// проверка CRC
			byte[] crc = GetCRC(ref data, startIndex, 12 + 6 * data[startIndex + 11]);
			if (crc[0] != data[startIndex + 12 + 6 * data[startIndex + 11]] || crc[1] != data[startIndex + 13 + 6 * data[startIndex + 11]])
			{
				return 4;
			}

			// если все замечательно - то парсинг данных
			packetDataStruct.PacketLength = 13 + 6 * data[startIndex + 11];
			packetDataStruct.Day = data[startIndex + 4];
			packetDataStruct.Month = data[startIndex + 5];
			packetDataStruct.Year = (data[startIndex + 6] << 8) + data[startIndex + 7];
			packetDataStruct.Hour = data[startIndex + 8];
			packetDataStruct.Minute = data[startIndex + 9];
			packetDataStruct.Second = data[startIndex + 10];
			packetDataStruct.ChannelCount = data[startIndex + 11];
			// если каналов >= 1
			if (packetDataStruct.ChannelCount != 0)
			{
				packetDataStruct.Status = new byte[packetDataStruct.ChannelCount];
				packetDataStruct.Value = new float[packetDataStruct.ChannelCount];
				packetDataStruct.SetPointFlag = new byte[packetDataStruct.ChannelCount];

				for (int i = 0; i < packetDataStruct.ChannelCount; i++)
				{
					// Channel record: status byte, value float, setpoint mask byte.
					packetDataStruct.Status[i] = data[startIndex + 12 + 6 * i];
					packetDataStruct.Value[i] = GetFloat(ref data, startIndex + 13 + 6 * i);
					packetDataStruct.SetPointFlag[i] = data[startIndex + 17 + 6 * i];
				}
			}
			else
			{
				return 5;
			}
			return 0;
		}

		/// <summary>
		/// Length-only variant of ParseDataStruct with the same checks; zero channels give length
		/// 13 and code 0 rather than 5.
		/// </summary>
		public static byte ParseDataStruct(ref byte[] data, int startIndex, out int packetLength)
		{
			packetLength = 0;

			// проверка на достаточно длины
			if (startIndex + 4 > data.Length)
			{
				return 1;
			}

			// проверка на наличие маркера SYNC
			if (data[startIndex + 0] != 0x82 || data[startIndex + 1] != 0x55 || data[startIndex + 2] != 0x20 || data[startIndex + 3] != 0xFF)
			{
				return 2;
			}

			// проверка на достаточность длины пакета
			if (startIndex + 12 > data.Length)
			{
				return 3;
			}

			// проверка на достаточность длины пакета
			if (startIndex + 14 + 6 * data[startIndex + 11] > data.Length)
			{
				return 3;
			}

			// проверка CRC
			byte[] crc = GetCRC(ref data, startIndex, 12 + 6 * data[startIndex + 11]);
			if (crc[0] != data[startIndex + 12 + 6 * data[startIndex + 11]] || crc[1] != data[startIndex + 13 + 6 * data[startIndex + 11]])
			{
				return 4;
			}

			packetLength = 13 + 6 * data[startIndex + 11];
			return 0;
		}

		/// <summary>
		/// Table-driven 16-bit checksum over count bytes starting at startIndex. crc starts at
		/// 0xFFFF, and each step combines bits 8..15 of crc with the data byte to pick a table
		/// entry. crc is shifted left without masking, but higher bits never reach the index or the
		/// result, so only the low 16 bits matter.
		/// </summary>
		public static byte[] GetCRC(ref byte[] data, int startIndex, int count)
		{
			uint crc = 0xFFFF;
			for (int i = startIndex; i < startIndex + count; i++)
			{
				crc = (crc << 8) ^ bufferCRC[((crc >> 8) ^ data[i]) & 0xFF];
			}

			byte[] returnValue = new byte[2];
			// BitConverter uses machine byte order; on a little-endian machine temp[0] is the low
			// byte. The result is therefore bits 8..15 followed by bits 0..7, the order in which
			// the parsers compare it with the stored checksum.
			byte[] temp = BitConverter.GetBytes(crc);
			returnValue[0] = temp[1];
			returnValue[1] = temp[0];
			return returnValue;
		}

		/// <summary>
		/// Reads four bytes at startIndex as a float in the machine's byte order, lowest byte first
		/// on little-endian machines. The caller must ensure that startIndex + 4 fits in data.
		/// </summary>
		public static float GetFloat(ref byte[] data, int startIndex)
		{
			byte[] array = new byte[4];
			for (int i = 0; i < 4; i++)
			{
				array[i] = data[startIndex + i];
			}
			return (BitConverter.ToSingle(array, 0));
		}

		/// <summary>
		/// Turns the six bytes at startIndex into a six-character string. Bytes below 0x20 and
		/// unmapped bytes in 0x80..0xBF become spaces, printable ASCII is kept, 0x7F becomes '°',
		/// 0xA8 and 0xB8 become Ё and ё, and 0xC0..0xFF map in order onto Cyrillic А..я through the
		/// switch below.
		/// </summary>
		public static string GetString(ref byte[] data, int startIndex)
		{
			char[] tempChar = new char[6];
			for (int i = 0; i < 6; i++)
			{
				if (data[startIndex + i] < 0x20)
				{
					tempChar[i] = ' ';
				}
				else if (data[startIndex + i] >= 0x20 && data[startIndex + i] <= 0x7E)
				{
					tempChar[i] = (char)data[startIndex + i];
				}
				else if (data[startIndex + i] == 0x7F)
				{
					tempChar[i] = '°';
				}
				else if (data[startIndex + i] > 0x7F && data[startIndex + i] < 0xC0)
				{
					if (data[startIndex + i] == 0xA8)
					{
						tempChar[i] = 'Ё';
					}
					else if (data[startIndex + i] == 0xB8)
					{
						tempChar[i] = 'ё';
					}
					else
					{
						tempChar[i] = ' ';
					}
				}
				else
				{
					switch (data[startIndex + i])
					{
						case 0xC0:
							tempChar[i] = 'А';
							break;
						case 0xC1:
							tempChar[i] = 'Б';
							break;
						case 0xC2:
							tempChar[i] = 'В';
							break;
						case 0xC3:
							tempChar[i] = 'Г';
							break;
						case 0xC4:
							tempChar[i] = 'Д';
							break;
						case 0xC5:
							tempChar[i] = 'Е';
							break;
						case 0xC6:
							tempChar[i] = 'Ж';
							break;
						case 0xC7:
							tempChar[i] = 'З';
							break;
						case 0xC8:
							tempChar[i] = 'И';
							break;
						case 0xC9:
							tempChar[i] = 'Й';
							break;
						case 0xCA:
							tempChar[i] = 'К';
							break;
						case 0xCB:
							tempChar[i] = 'Л';
							break;
						case 0xCC:
							tempChar[i] = 'М';
							break;
						case 0xCD:
							tempChar[i] = 'Н';
							break;
						case 0xCE:
							tempChar[i] = 'О';
							break;
						case 0xCF:
							tempChar[i] = 'П';
							break;
						case 0xD0:
							tempChar[i] = 'Р';
							break;
						case 0xD1:
							tempChar[i] = 'С';
							break;
						case 0xD2:
							tempChar[i] = 'Т';
							break;
						case 0xD3:
							tempChar[i] = 'У';
							break;
						case 0xD4:
							tempChar[i] = 'Ф';
							break;
						case 0xD5:
							tempChar[i] = 'Х';
							break;
						case 0xD6:
							tempChar[i] = 'Ц';
							break;
						case 0xD7:
							tempChar[i] = 'Ч';
							break;
						case 0xD8:
							tempChar[i] = 'Ш';
							break;
						case 0xD9:
							tempChar[i] = 'Щ';
							break;
						case 0xDA:
							tempChar[i] = 'Ъ';
							break;
						case 0xDB:
							tempChar[i] = 'Ы';
							break;
						case 0xDC:
							tempChar[i] = 'Ь';
							break;
						case 0xDD:
							tempChar[i] = 'Э';
							break;
						case 0xDE:
							tempChar[i] = 'Ю';
							break;
						case 0xDF:
							tempChar[i] = 'Я';
							break;
						case 0xE0:
							tempChar[i] = 'а';
							break;
						case 0xE1:
							tempChar[i] = 'б';
							break;
						case 0xE2:
							tempChar[i] = 'в';
							break;
						case 0xE3:
							tempChar[i] = 'г';
							break;
						case 0xE4:
							tempChar[i] = 'д';
							break;
						case 0xE5:
							tempChar[i] = 'е';
							break;
						case 0xE6:
							tempChar[i] = 'ж';
							break;
						case 0xE7:
							tempChar[i] = 'з';
							break;
						case 0xE8:
							tempChar[i] = 'и';
							break;
						case 0xE9:
							tempChar[i] = 'й';
							break;
						case 0xEA:
							tempChar[i] = 'к';
							break;
						case 0xEB:
							tempChar[i] = 'л';
							break;
						case 0xEC:
							tempChar[i] = 'м';
							break;
						case 0xED:
							tempChar[i] = 'н';
							break;
						case 0xEE:
							tempChar[i] = 'о';
							break;
						case 0xEF:
							tempChar[i] = 'п';
							break;
						case 0xF0:
							tempChar[i] = 'р';
							break;
						case 0xF1:
							tempChar[i] = 'с';
							break;
						case 0xF2:
							tempChar[i] = 'т';
							break;
						case 0xF3:
							tempChar[i] = 'у';
							break;
						case 0xF4:
							tempChar[i] = 'ф';
							break;
						case 0xF5:
							tempChar[i] = 'х';
							break;
						case 0xF6:
							tempChar[i] = 'ц';
							break;
						case 0xF7:
							tempChar[i] = 'ч';
							break;
						case 0xF8:
							tempChar[i] = 'ш';
							break;
						case 0xF9:
							tempChar[i] = 'щ';
							break;
						case 0xFA:
							tempChar[i] = 'ъ';
							break;
						case 0xFB:
							tempChar[i] = 'ы';
							break;
						case 0xFC:
							tempChar[i] = 'ь';
							break;
						case 0xFD:
							tempChar[i] = 'э';
							break;
						case 0xFE:
							tempChar[i] = 'ю';
							break;
						case 0xFF:
							tempChar[i] = 'я';
							break;
					}
				}
			}
			return (new string(tempChar));
		}

		#endregion
		#endregion
	}
}
