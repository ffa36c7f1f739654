/*
 * Checks the benchmark replies over Bridge and the PeriodInfo, BenchScore and PBContextValues
 * helpers. Benchmark sends one perform request for a disk and passes a predicate that picks out a
 * result or error reply as the one to wait for. The test then expects progress replies in the
 * returned list, with the result as its last entry. The remaining tests build the helpers directly
 * and compare their computed text, dates, widths and selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PBP;
using Xunit;

namespace Tests
{
    public class PBPTests
    {
        /// <summary>
        /// Each reply is deserialized twice: once inside the predicate to read its type, and once
        /// in the Select that builds the returned list.
        /// </summary>
        private static List<PBMsg.PBFeatMsg> Benchmark(uint disk)
        {
            PBMsg.PBPresMsg request = new PBMsg.PBPresMsg { PB_CMD_TYPE = PBMsg.PBPresMsg.ePBP2FCmd_Type.ePBP2FCmd_PERFORM_BM };
            request.PB_DEV_INFO = new PBMsg.PBPresMsg.PERF_BENCH_DEV_LIST { DEVINDEX = disk };
            return Bridge.Request(PBMsg.PBCommon.GetGUID(), JsonConvert.SerializeObject(request, Formatting.Indented), reply =>
                {
                    PBMsg.PBFeatMsg.ePBF2PResp_Type type = JsonConvert.DeserializeObject<PBMsg.PBFeatMsg>(reply).RESP_TYPE;
                    // Progress replies fail this check, so they are kept in the list without
                    // ending the wait. An error also counts as final, which lets disk 2 return a
                    // single reply.
                    return type == PBMsg.PBFeatMsg.ePBF2PResp_Type.ePBF2PResp_PBRESULT || type == PBMsg.PBFeatMsg.ePBF2PResp_Type.ePBF2PResp_ERROR;
                })
                .Select(JsonConvert.DeserializeObject<PBMsg.PBFeatMsg>).ToList();
        }

        [Fact]
        public void BenchmarkReportsProgressThenItsResultOrFailsWithoutVolume()
        {
            List<PBMsg.PBFeatMsg> replies = Benchmark(1);

            Assert.Contains(replies, reply => reply.RESP_TYPE == PBMsg.PBFeatMsg.ePBF2PResp_Type.ePBF2PResp_PROGRESS);
            // Ranges rather than exact values are asserted, so the measured figures may vary
            // within those bounds.
            PBMsg.PBFeatMsg.PERF_BENCH_RECORD_VAL result = replies.Last().PB_RESULT.PB_LATEST;
            Assert.InRange(result.SEQ_READ, 500, 560);
            Assert.InRange(result.RAND_WRITE, 79000, 88000);
            // The record time goes through BenchScore's MeasureTime formatting and must still
            // parse as a DateTime.
            Assert.True(DateTime.TryParse(new BenchScore { MeasureTime = result.PB_RECORD_TIME }.MeasureTime, out _));

            // Disk 2 has no volume, so the error is the first and only reply.
            PBMsg.PBFeatMsg error = Benchmark(2).Single();
            Assert.Equal(PBMsg.PBFeatMsg.ePBF2PResp_Type.ePBF2PResp_ERROR, error.RESP_TYPE);
            Assert.Equal(ePBC_ERR_TYPE.ePBC_ERR_VOLUME_NOT_FOUND, error.PB_ERROR_DESC);
        }

        [Fact]
        public void PeriodGivesItsStartDateAndText()
        {
            // DateTime.Today has no time part, so these start dates are whole days: three months
            // or one year before today.
            Assert.Equal(DateTime.Today.AddMonths(-3), new PeriodInfo { Period = ePeriod.Past_3Month }.DateTime);
            Assert.Equal(DateTime.Today.AddYears(-1), new PeriodInfo { Period = ePeriod.Past_1Year }.DateTime);
            // A PeriodInfo with no Period set reports the one-month text, so the enum's default
            // value is the past-month period.
            Assert.Equal("Past 1 month", new PeriodInfo().PeriodString);
            Assert.Equal("No results in the past 6 months.", new PeriodInfo { Period = ePeriod.Past_6Month }.PeriodNoHistoryString);
            // An undefined period value falls back to "Unknown" text.
            Assert.Equal("Unknown", new PeriodInfo { Period = (ePeriod)7 }.PeriodString);
        }

        [Fact]
        public void ScoreShowsItsTimeAndScalesItsBars()
        {
            BenchScore score = new BenchScore { MeasureTime = "2026-12-01 10:20:30", SeqRead = 500, MaxSeqRead = 1000 };

            // The stored time string is read back reformatted with dots after year, month and day,
            // with the time of day unchanged.
            Assert.Equal("2026. 12. 01. 10:20:30", score.MeasureTime);
            // Half of the maximum, 500 of 1000, maps to a width of 105.5, so the width is not a
            // plain percentage of the value.
            Assert.Equal(105.5, score.SeqReadWidth);
            // With no time set, the text is "No result" instead of an empty string.
            Assert.Equal("No result", new BenchScore().MeasureTime);
        }

        [Fact]
        public void SelectedDriveFollowsTheIndex()
        {
            PBContextValues context = new PBContextValues();
            context.DriveInfoList.Add(new DriveInfo { ModelName = "A" });
            context.DriveInfoList.Add(new DriveInfo { ModelName = "B" });

            context.DriveIndex = 1;
            Assert.Equal("B", context.SelectedDrive.ModelName);
            // Unlike PRContextValues and SEContext, a negative index is ignored here: index 1
            // stays and B remains selected.
            context.DriveIndex = -1;
            Assert.Equal("B", context.SelectedDrive.ModelName);
            // Index 2 is one past the end of the two drives and yields a null selection.
            context.DriveIndex = 2;
            Assert.Null(context.SelectedDrive);
        }
    }
}
