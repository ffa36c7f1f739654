/*
 * Builds a fake benchmark reply without touching any disk. For each of seven drives it fills a
 * latest score and a seven-entry history with random values capped by fixed maximums. It then
 * hands the filled PBContextValues straight to whoever subscribed to W2AMessageCallbackEvent.
 */
using System;
using System.Collections.ObjectModel;

namespace PBP
{
	class DummyMock
	{
		public delegate void RequestDoneCallback(PBContextValues contextValues);
		public event RequestDoneCallback W2AMessageCallbackEvent;

		/// <summary>
		/// One Random instance serves every call, so repeated requests draw from a single sequence
		/// instead of reseeding each time.
		/// </summary>
		Random random = new Random();

		public DummyMock()
		{
		}

		public void PushMessageP2F(string guid, string message)
		{
			PBContextValues cv = new PBContextValues();
			int DriveCnt = 7;
			for (int i = 0; i < DriveCnt; i++)
			{
				DriveInfo item = new DriveInfo();
				item.ModelName = "QUAVILOR SSD 850 EVO 250GB " + i;

				BenchScore score = new BenchScore();
				score.MeasureTime = "YYYY.MM.DD. HH:MM:SS";
				score.MaxSeqRead = 4000;
				score.MaxSeqWrite = 4000;
				score.MaxRanRead = 400000;
				score.MaxRanWrite = 400000;

				// Next(max) returns 0 to max minus one, so SeqRead lands in 0..3999 and RanRead in
				// 0..399999.
				score.SeqRead = random.Next(score.MaxSeqRead);
				score.SeqWrite = random.Next(score.MaxSeqWrite);
				score.RanRead = random.Next(score.MaxRanRead);
				score.RanWrite = random.Next(score.MaxRanWrite);
				item.LatestScore = score;

				item.BenchScores = new ObservableCollection<BenchScore>();
				// The history length reuses DriveCnt, so every drive gets exactly seven past
				// scores.
				for (int j = 0; j < DriveCnt; j++)
				{
					BenchScore historyScore = new BenchScore();
					historyScore.MeasureTime = "YYYY.MM.DD. HH:MM:SS";
					historyScore.MaxSeqRead = 4000;
					historyScore.MaxSeqWrite = 4000;
					historyScore.MaxRanRead = 400000;
					historyScore.MaxRanWrite = 400000;

					historyScore.SeqRead = random.Next(historyScore.MaxSeqRead);
					historyScore.SeqWrite = random.Next(historyScore.MaxSeqWrite);
					historyScore.RanRead = random.Next(historyScore.MaxRanRead);
					historyScore.RanWrite = random.Next(historyScore.MaxRanWrite);
					item.BenchScores.Add(historyScore);
				}

				cv.DriveInfoList.Add(item);
			}

			// The handler runs synchronously on the caller's thread. A subscriber must be attached
			// before this call, because the event is invoked without a null check.
			W2AMessageCallbackEvent(cv);
		}
	}
}
