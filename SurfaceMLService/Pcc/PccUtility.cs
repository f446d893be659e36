using LadybugCore.Model;
using SurfaceMLService.Utilities;
using static SurfaceMLService.Utilities.Win32API;

namespace SurfaceMLService.Pcc
{
    public static class PccUtility
    {
        /// <summary>
        /// We should not set max rsoc to 80 if the battery rsoc is greater than 80.
        /// PCC has already engaged in battery charge limits. If we disengage PCC,
        /// battery can become full again. Hence we should set max rsoc to 100 (default)
        /// if battery rsoc is greater than 80.
        /// </summary>
        public const double MaxBatteryRsoc_Default = 100.0;
        public const double MaxBatteryRsoc_ProtectionActive = 80.0;
        /// <summary>
        /// Inclusive lower bound used by GetHvtRsocStatusFromRsoc.
        /// </summary>
        public const double MinHvtAccBatteryRsoc = 81.0;

        /// <summary>
        /// -1 <=> Prediction send fail value.
        /// </summary>
        public const int PredictionSendFailValue = -1;
        /// <summary>
        /// -2 <=> Prediction skip value.
        /// </summary>
        public const int PredictionSendSkipValue = -2;
        /// <summary>
        /// -3 <=> Invalid Prediction value.
        /// </summary>
        public const int PredictionSendInvalidValue = -3;

        /// <summary>
        /// We don't have to send the whole 8h prediction to the firmware.
        /// Next hour prediction is enough as firmware will fetch more
        /// prediction after every 1h.
        /// </summary>
        public const int NEXT_HOUR_PCC_PREDICTION_COUNT = 4;
        /// <summary>
        /// It is the number of predictions chcked. Internal not from eval.
        /// </summary>
        public const int EXPECTED_PREDICTIONS_COUNT = 8;

        /// <summary>
        /// Expands val into 24 one-byte flags, where flag i is bit i of val (0 or 1). Bits from 24
        /// up are dropped. Example: 5 gives [1, 0, 1, 0, ...], and the other 21 bytes are 0.
        /// </summary>
        public static byte[] IntToFwPredictionByteArray(int val)
        {
            byte[] predictionArray = new byte[3 * EXPECTED_PREDICTIONS_COUNT * sizeof(byte)];
            for (int i = 0; i < predictionArray.Length; ++i)
            {
                predictionArray[i] = (byte)((val & (1 << i)) > 0 ? 1 : 0);
            }
            return predictionArray;
        }

        /// <summary>
        /// Inverse of IntToFwPredictionByteArray over 24 positions. Any byte above zero counts as a
        /// set bit. Positions past the end of a short array count as set. Example: [0, 1] gives bit
        /// 1 plus bits 2 to 23, i.e. 0xFFFFFE.
        /// </summary>
        public static int FwPredictionByteArrayToInt(byte[] byteArr)
        {
            int fwPrediction = 0;
            for (int i = 0; i < 3 * EXPECTED_PREDICTIONS_COUNT; ++i)
            {
                if (i >= byteArr.Length)
                {
                    fwPrediction |= (1 << i);
                }
                else if (byteArr[i] > 0)
                {
                    fwPrediction |= (1 << i);
                }
            }
            return fwPrediction;
        }

        /// <summary>
        /// Generate Pcc transitions from all the Fw Prediction sent.
        /// </summary>
        /// <param name="fwPredictionsSent">
        /// List of all the Fw Prediction sent.
        /// </param>
        /// <param name="lastFwPredictionSent">
        /// Last Fw Prediction sent prior to start of our
        /// checking.
        /// </param>
        /// <param name="startTime">
        /// Start of the time range in which we have to count
        /// pcc transitions due to MLService predictions.
        /// </param>
        /// <param name="endTime">
        /// End of the time range in which we have to count
        /// pcc transitions due to MLService predictions.
        /// </param>
        public static List<DataPoint> GenerateEstimatedPccTransitionEventsFromPredictions(List<DataPoint> fwPredictionsSent, DataPoint? lastFwPredictionSent, DateTime startTime, DateTime endTime)
        {

            List<DataPoint> pccTransitions = new List<DataPoint>();

            // A missing prior prediction becomes an invalid-marked placeholder, so the span starts
            // disengaged until the first valid prediction is reached.
            if (lastFwPredictionSent == null)
            {
                lastFwPredictionSent = new DataPoint
                {
                    Timestamp = DateTime.MinValue,
                    Val = PredictionSendInvalidValue
                };
            }

            // Sort the fwPredictionsSent based on timestamp.
            fwPredictionsSent = fwPredictionsSent.OrderBy(r => r.Timestamp).ToList();

            // The first entry is always at startTime with the initial status. Later entries are
            // added only when the status changes, so a span shorter than one minute yields just
            // this entry.
            PccStatus currentPccStatus = IsPccEngageCriteriaMet(startTime, lastFwPredictionSent) ? PccStatus.pccEngaged : PccStatus.pccDisengaged;
            pccTransitions.Add(new DataPoint
            {
                Timestamp = startTime,
                Val = (int)currentPccStatus
            });

            int idx = 0;
            // Steps one minute at a time from startTime + 1 min through endTime inclusive. Each
            // step consumes at most one prediction, so predictions in the same minute are taken on
            // successive steps. The single index only works because the list was sorted above.
            for (DateTime t = startTime.AddMinutes(1); t <= endTime; t = t.AddMinutes(1))
            {
                if (idx < fwPredictionsSent.Count && fwPredictionsSent[idx].Timestamp <= t)
                {
                    // Fail, skip and invalid sends are stepped over, so the previous valid
                    // prediction stays in force.
                    if (IsFwPredictionValueValid((int)fwPredictionsSent[idx].Val))
                    {
                        lastFwPredictionSent = fwPredictionsSent[idx];
                    }
                    idx++;
                }

                PccStatus newPccStatus = IsPccEngageCriteriaMet(t, lastFwPredictionSent) ? PccStatus.pccEngaged : PccStatus.pccDisengaged;
                if (newPccStatus != currentPccStatus)
                {
                    currentPccStatus = newPccStatus;

                    pccTransitions.Add(new DataPoint
                    {
                        Timestamp = t,
                        Val = (int)currentPccStatus
                    });
                }
            }
            return pccTransitions;
        }

        /// <summary>
        /// Checks whether the value is a valid FW prediction, i.e. not one
        /// of the fail, skip or invalid marker values.
        /// </summary>
        /// <param name="value">
        /// FW Prediction value.
        /// </param>
        /// <returns>
        /// If the value is valid, then return true, else false.
        /// </returns>
        public static bool IsFwPredictionValueValid(int value)
        {
            bool retVal = true;
            if (value == PredictionSendFailValue ||
                value == PredictionSendSkipValue ||
                value == PredictionSendInvalidValue)
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// It converts the numeric FW Prediction to predictions in the
        /// next hour. It then checks PCC Engagement criteria.
        /// </summary>
        /// <param name="currentTime">
        /// Current Time.
        /// </param>
        /// <param name="lastPredictionUpdate">
        /// Last Fw Prediction Sent prior to now.
        /// </param>
        /// <returns>
        /// If criteria is met, then return true, else false.
        /// </returns>
        public static bool IsPccEngageCriteriaMet(DateTime currentTime, DataPoint lastPredictionUpdate)
        {
            // Starts as engaged. It turns false only when hours 1 and 2 are both dcPredicted and
            // either hour 0 is also dcPredicted, or hour 3 is dcPredicted and currentTime has
            // reached predictionStartTime minus one hour.
            bool retVal = true;

            // Fail, skip and invalid markers (-1, -2, -3) are rejected before decoding, so they
            // always read as not engaged.
            if (!IsFwPredictionValueValid((int)lastPredictionUpdate.Val))
            {
                /// In this case our PCC status does not change. Hence no need to
                /// call us for the check of PCC engagement criteria check.
                return false;
            }
            var predictionInt = (int)lastPredictionUpdate.Val;

            var predictionBytes = PccUtility.IntToFwPredictionByteArray(predictionInt);
            // Whole hours since the prediction was sent, truncated toward zero. This picks which
            // hourly flag counts as "now". Example: sent at 10:00 and checked at 12:40 gives
            // offset 2, so flags 2 to 5 are examined and predictionStartTime is 13:00.
            var offset = (int)(currentTime - lastPredictionUpdate.Timestamp).TotalHours;
            var predictionStartTime = lastPredictionUpdate.Timestamp.AddHours(offset+1);

            PccModel.PredictionOutput[] currPrediction = new PccModel.PredictionOutput[NEXT_HOUR_PCC_PREDICTION_COUNT];
            // Only the first EXPECTED_PREDICTIONS_COUNT (8) of the 24 flags are ever read.
            // Example: offset 6 reads flags 6 and 7 and fills the last two slots with dcPredicted.
            for (int i = 0; i < NEXT_HOUR_PCC_PREDICTION_COUNT; ++i)
            {
                // 8 <=> Total prediction
                // 4 <=> Next 4 hours prediction is sent to firmware
                if (offset + i >= EXPECTED_PREDICTIONS_COUNT)
                {
                    ///< if item not available default it to dc_predicted.
                    currPrediction[i] = PccModel.PredictionOutput.dcPredicted;
                }
                else
                {
                    // Each flag is 0 or 1 and is cast straight to PredictionOutput, so the enum's
                    // 0 and 1 members decide what a set or clear bit means.
                    currPrediction[i] = (PccModel.PredictionOutput)predictionBytes[offset + i];
                }
            }

            // Check Criteria
            if (currPrediction[1] == PccModel.PredictionOutput.dcPredicted &&
                currPrediction[2] == PccModel.PredictionOutput.dcPredicted)
            {
                if (currPrediction[0] == PccModel.PredictionOutput.dcPredicted)
                {
                    // Basic engagement
                    retVal = false;
                }
                else if (currPrediction[3] == PccModel.PredictionOutput.dcPredicted &&
                    currentTime >= predictionStartTime.AddHours(-1))
                {
                    /// Enhanced logic
                    /// We have already sent a prediction took us to non dc
                    /// predicted region. It has not come into effect yet. Hence
                    /// we should not try to send the same prediction with different
                    /// offset.
                    retVal = false;
                }
            }
            return retVal;
        }

        /// <summary>
        /// One span with a constant value. val holds an enum's integer value, and both ends default
        /// to DateTime.MinValue.
        /// </summary>
        public class DataRegion
        {
            public double val { get; set; }
            public DateTime start { get; set; } = DateTime.MinValue;
            public DateTime end { get; set; } = DateTime.MinValue;
        }

        /// <summary>
        /// Stored in DataRegion.val as its integer value, with NotInHvtAccRegion 0 and
        /// InHvtAccRegion 1.
        /// </summary>
        public enum HvtAccumulationStatus
        {
            NotInHvtAccRegion,
            InHvtAccRegion,
        }

        /// <summary>
        /// Statuses are stored as int and cast back from int or double, so pccDisengaged must stay
        /// 0 and pccEngaged 1.
        /// </summary>
        public enum PccStatus
        {
            pccDisengaged,
            pccEngaged,
        };

        public enum BpmStatus
        {
            bpmDisengaged,
            bpmEngaged,
        };

        /// <summary>
        /// Splits [startTime, endTime] into back-to-back regions, each ending where the next
        /// begins. Transitions must be in ascending time. Earlier ones are skipped without changing
        /// status, and the first one past endTime stops the scan. A transition equal to the current
        /// status adds nothing. Example: start 0, transitions (10:20, 1) and (10:50, 0), span
        /// 10:00–11:00 gives 10:00–10:20 = 0, 10:20–10:50 = 1, 10:50–11:00 = 0.
        /// </summary>
        public static List<DataRegion> BuildPccStatusRegionsWithinSpan(List<DataPoint> pccTransitions, DateTime startTime, DateTime endTime, double statusStart)
        {
            var regions = new List<DataRegion>();
            var fillToEnd = true;

            var currentStatus = (PccStatus)statusStart;
            DateTime regionStart = startTime;

            foreach (var e in pccTransitions)
            {
                if (e.Timestamp > endTime)
                {
                    break;
                }

                if (e.Timestamp < startTime)
                {
                    continue;
                }

                if ((int)e.Val != (int)currentStatus)
                {
                    regions.Add(new DataRegion
                    {
                        start = regionStart,
                        end = e.Timestamp,
                        val = (int)currentStatus
                    });

                    regionStart = e.Timestamp;
                    currentStatus = (PccStatus)(int)e.Val;

                    // A change exactly at endTime closes the last region there, so no zero-length
                    // region is appended. A change exactly at startTime still yields a zero-length
                    // first region.
                    if (regionStart == endTime)
                    {
                        fillToEnd = false;
                    }
                }
            }

            if (fillToEnd)
            {
                regions.Add(new DataRegion
                {
                    start = regionStart,
                    end = endTime,
                    val = (int)currentStatus
                });
            }
            return regions;
        }

        /// <summary>
        /// Same region rules, but each sample is first reduced to engaged or disengaged by bit 10.
        /// Samples that differ only in other bits do not split a region.
        /// </summary>
        public static List<DataRegion> BuildPccStatusRegionsFromProtectionStatusWithinSpan(List<DataPoint> protectionStatusData, DateTime startTime, DateTime endTime, double statusStart)
        {
            var regions = new List<DataRegion>();
            var fillToEnd = true;

            var currentStatus = GetPccStatusFromProtectionStatus(statusStart);
            DateTime regionStart = startTime;

            foreach (var e in protectionStatusData)
            {
                var newStatus = GetPccStatusFromProtectionStatus(e.Val);

                if (e.Timestamp > endTime)
                {
                    break;
                }

                if (e.Timestamp < startTime)
                {
                    continue;
                }

                if (newStatus != currentStatus)
                {
                    regions.Add(new DataRegion
                    {
                        start = regionStart,
                        end = e.Timestamp,
                        val = (int)currentStatus
                    });

                    regionStart = e.Timestamp;
                    currentStatus = newStatus;

                    if (regionStart == endTime)
                    {
                        fillToEnd = false;
                    }
                }
            }

            if (fillToEnd)
            {
                regions.Add(new DataRegion
                {
                    start = regionStart,
                    end = endTime,
                    val = (int)currentStatus
                });
            }
            return regions;
        }

        /// <summary>
        /// Same region rules, with each sample reduced by bit 6 before comparing.
        /// </summary>
        public static List<DataRegion> BuildBpmStatusRegionsFromProtectionStatusWithinSpan(List<DataPoint> protectionStatusData, DateTime startTime, DateTime endTime, double statusStart)
        {
            var regions = new List<DataRegion>();
            var fillToEnd = true;

            var currentStatus = GetBpmStatusFromProtectionStatus(statusStart);
            DateTime regionStart = startTime;

            foreach (var e in protectionStatusData)
            {
                var newStatus = GetBpmStatusFromProtectionStatus(e.Val);

                if (e.Timestamp > endTime)
                {
                    break;
                }

                if (e.Timestamp < startTime)
                {
                    continue;
                }

                if (newStatus != currentStatus)
                {
                    regions.Add(new DataRegion
                    {
                        start = regionStart,
                        end = e.Timestamp,
                        val = (int)currentStatus
                    });

                    regionStart = e.Timestamp;
                    currentStatus = newStatus;

                    if (regionStart == endTime)
                    {
                        fillToEnd = false;
                    }
                }
            }

            if (fillToEnd)
            {
                regions.Add(new DataRegion
                {
                    start = regionStart,
                    end = endTime,
                    val = (int)currentStatus
                });
            }
            return regions;
        }

        /// <summary>
        /// Same region rules, with raw values cast to SYSTEM_POWER_CONDITION.
        /// </summary>
        public static List<DataRegion> BuildAcDcStatusRegionsWithinSpan(List<DataPoint> acDcData, DateTime startTime, DateTime endTime, double statusStart)
        {
            var regions = new List<DataRegion>();
            var fillToEnd = true;

            var currentStatus = (SYSTEM_POWER_CONDITION)statusStart;
            DateTime regionStart = startTime;

            foreach (var e in acDcData)
            {
                if (e.Timestamp > endTime)
                {
                    break;
                }

                if (e.Timestamp < startTime)
                {
                    continue;
                }

                if ((int)e.Val != (int)currentStatus)
                {
                    regions.Add(new DataRegion
                    {
                        start = regionStart,
                        end = e.Timestamp,
                        val = (int)currentStatus
                    });

                    regionStart = e.Timestamp;
                    currentStatus = (SYSTEM_POWER_CONDITION)(int)e.Val;

                    if (regionStart == endTime)
                    {
                        fillToEnd = false;
                    }
                }
            }

            if (fillToEnd)
            {
                regions.Add(new DataRegion
                {
                    start = regionStart,
                    end = endTime,
                    val = (int)currentStatus
                });
            }
            return regions;
        }

        /// <summary>
        /// Same region rules over rsoc, bucketed by GetHvtRsocStatusFromRsoc. Moves that stay on
        /// one side of 81 do not split a region.
        /// </summary>
        public static List<DataRegion> BuildHvtRsocRegionsWithinSpan(List<DataPoint> batteryRsocData, DateTime startTime, DateTime endTime, double rsocStart)
        {
            var regions = new List<DataRegion>();
            var fillToEnd = true;

            var currentStatus = GetHvtRsocStatusFromRsoc(rsocStart);
            DateTime regionStart = startTime;

            foreach (var e in batteryRsocData)
            {
                var newStatus = GetHvtRsocStatusFromRsoc(e.Val);

                if (e.Timestamp > endTime)
                {
                    break;
                }

                if (e.Timestamp < startTime)
                {
                    continue;
                }

                if (newStatus != currentStatus)
                {
                    regions.Add(new DataRegion
                    {
                        start = regionStart,
                        end = e.Timestamp,
                        val = (int)currentStatus
                    });

                    regionStart = e.Timestamp;
                    currentStatus = newStatus;

                    if (regionStart == endTime)
                    {
                        fillToEnd = false;
                    }
                }
            }

            if (fillToEnd)
            {
                regions.Add(new DataRegion
                {
                    start = regionStart,
                    end = endTime,
                    val = (int)currentStatus
                });
            }
            return regions;
        }

        public static HvtAccumulationStatus GetHvtRsocStatusFromRsoc(double rsoc)
        {
            HvtAccumulationStatus status;

            // The threshold is inclusive: 81.0 is in the region, 80.9 is not.
            if (rsoc >= MinHvtAccBatteryRsoc)
            {
                status = HvtAccumulationStatus.InHvtAccRegion;
            }
            else
            {
                status = HvtAccumulationStatus.NotInHvtAccRegion;
            }

            return status;
        }

        /// <summary>
        /// 1_PP_GU_TouchPoints_Power_SoTMeasuredOptimizationPostOS(1.0) has PCC bit set at index 10.
        /// Note: For FW, the LSB bit is at index 1, whereas in our implementation we are using LSB
        /// at index 0.
        /// </summary>
        public static BpmStatus GetBpmStatusFromProtectionStatus(double protectionStatus)
        {
            // Example: protection status 1088 (0x440) has bits 6 and 10 set, so it reads as BPM
            // engaged here and PCC engaged in GetPccStatusFromProtectionStatus. The fraction is
            // dropped by the ushort cast before masking.
            BpmStatus bpmStatus = 0;

            /// 64 <=> BPM Enabled <=> Bit 6
            if (((ushort)protectionStatus & 0x40) != 0)
            {
                bpmStatus = BpmStatus.bpmEngaged;
            }
            else
            {
                bpmStatus = BpmStatus.bpmDisengaged;
            }

            return bpmStatus;
        }

        public static PccStatus GetPccStatusFromProtectionStatus(double protectionStatus)
        {
            PccStatus pccStatus = 0;

            /// 1024 <=> PCC Enabled <=> Bit 10
            if (((ushort)protectionStatus & 0x400) != 0)
            {
                pccStatus = PccStatus.pccEngaged;
            }
            else
            {
                pccStatus = PccStatus.pccDisengaged;
            }

            return pccStatus;
        }
    }
}
