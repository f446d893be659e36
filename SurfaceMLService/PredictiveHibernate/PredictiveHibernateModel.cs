using Microsoft.AI.MachineLearning;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Windows.Storage.Streams;

namespace SurfaceMLService.PredictiveHibernate
{
    /// <summary>
    /// Holds the loaded ONNX model and one session over it. Dispose releases both, so the instance
    /// cannot be used for evaluation after that.
    /// </summary>
    public class PredictiveHibernateModel : IDisposable
    {
        public enum AcDcStatus
        {
            PoAc,
            PoDc
        }
        public enum MonitorPowerStatus
        {
            Off,
            On
        }

        public enum PredictionOutput
        {
            hibernatePredictedTrue,
            hibernatePredictedFalse
        }

        public enum ScreenOffReason
        {
            defaultReason
        }
        //onnx model
        LearningModel learningModel;
        LearningModelSession learningModelSession;

        public const MonitorPowerStatus DefaultMonitorStatus = MonitorPowerStatus.On;
        public const AcDcStatus DefaultAcDcStatus = AcDcStatus.PoDc;

        public class ModelInput
        {
            //Semicolon seperated reason string from CS Enter     
            //This is indicative of screen block reasons. Single string was chosen as the counts of 
            //individual blocks need to be captured. bag of words approach is used in DU these strings
            public string screenOffEnterReason { get; set; } = "";
            //AC power or battery operated
            public bool isPowerSourceAc { get; set; } = false;
            //Is Audio active
            public bool isAudioActive { get; set; } = false;
            //Bit map for user active 
            public static int[] isUserActiveIndices = new int[] {1, 2, 3, 4, 5, 6, 7, 52, 53, 54, 55, 60, 
                61, 62, 63, 64, 65, 66, 67, 68, 69, 70, 71, 76, 77, 78, 79, 80, 81, 82, 83, 84, 85, 86, 87, 
                88, 89, 90, 91, 92, 93, 94, 95, 376, 377, 378, 379, 560, 561, 562, 563, 656, 657, 658, 659, 
                664, 665, 666, 667 };
            /// <summary>
            /// GenerateOutputs reads isUserActive[i] for every position i in isUserActiveIndices,
            /// so any replacement BitArray needs at least that many bits or binding throws.
            /// </summary>
            public BitArray isUserActive { get; set; } = new BitArray(isUserActiveIndices.Length);
            //Bitmap of power source 
            public static int[] isOnAcIndices = new int[] { 1, 2, 3, 4, 5, 6, 7, 52, 53, 54, 55, 60, 61, 62, 
                63, 64, 65, 66, 67, 68, 69, 70, 71, 76, 77, 78, 79, 80, 81, 82, 83, 84, 85, 86, 87, 88, 89, 
                90, 91, 92, 93, 94, 95, 376, 377, 378, 379, 560, 561, 562, 563, 656, 657, 658, 659, 664, 
                665, 666, 667 };
            /// <summary>
            /// Same rule as isUserActive: GenerateOutputs reads one bit per entry of isOnAcIndices,
            /// by position, so the array must be at least that long.
            /// </summary>
            public BitArray isOnAc { get; set; } = new BitArray(isOnAcIndices.Length);
            //DateTime values that need to be converted to categorical
            //Day 
            public string dayOfWeek { get; set; } = "";
            //Hour 
            public string hourOfDay { get; set; } = "";
            public bool isHibernateEnabled { get; set; } = false;
            //Current Energy Saver state 
            public bool isEnergySaverActive { get; set; } = false;
            //Target Hibernate Timeout Seconds
            public long hibernateTimeoutSettingInSec { get; set; } = 0;
            //Current Standby Timeout percentage 
            public long hibernateBudgetPercentage { get; set; } = 0;
            //Current Battery Remaining Capacity entered (mWh) 
            public long entryBatteryRemainingCapacity { get; set; } = 0;
            //Current Battery Full Charge Capacity (mWh)
            public long entryBatteryFullCapacity { get; set; } = 0;
            //Current Value of system SKU 
            public bool isCommercial { get; set; } = false; 
            //Current value of system SKU
            public bool isEducation { get; set; } = false;
            //Current Product Name of system
            public string productName { get; set; } = "";
            //Current Product Line of system
            public string productLine { get; set; } = "";

            //Convert long into a TensorInt64Bit type for model input by reshaping it into a 1x1 long array
            public TensorInt64Bit TensorizeInt64ForInput(long value)
            {
                long[] value_array = new long[] { value };
                // Every model input is shaped 1x1, one row holding one value. The ONNX model's
                // inputs must accept that shape.
                long[] dimensions = new long[] { 1, 1 };//does not use batching
                return TensorInt64Bit.CreateFromArray(dimensions, value_array);
            }
            //Convert float into a TensorFloat type for model input by reshaping it into a 1x1 float array
            public TensorFloat TensorizeFloatForInput(float value)
            {
                float[] value_array = new float[] { value };
                long[] dimensions = new long[] { 1, 1 }; //does not use batching
                return TensorFloat.CreateFromArray(dimensions, value_array);
            }

            //Convert string into a TensorString type for model input by reshaping it into a 1x1 string array
            public TensorString TensorizeStringForInput(string value)
            {
                string[] value_array = new string[] { value };
                long[] dimensions = new long[] { 1, 1 };
                return TensorString.CreateFromArray(dimensions, value_array);
            }

            //Convert bool into a TensorBoolean type for model input by reshaping it into a 1x1 bool array
            public TensorBoolean TensorizeBoolForInput(bool value)
            {
                // The value is wrapped as a one-element array so it can be passed in the 1x1
                // shape.
                bool[] value_bool = new bool[] { value }; //does not use batching 
                long[] dimensions = new long[] { 1, 1 };
                return TensorBoolean.CreateFromArray(dimensions, value_bool);
            }
        }

        public class ModelOutput
        {
            public long label { get; set; }
            public float[] probabilities { get; set; }= new float[2];
        }

        //This class stores the entire the I/O data of the model evaluation
        public class ModelEvaluationResult
        {
            public ModelInput input { get; set; } = new ModelInput();
            public ModelOutput output { get; set; } = new ModelOutput();
        }

        /// <summary>
        /// Loading and session creation run synchronously here. A bad path or model throws out of
        /// the constructor.
        /// </summary>
        public PredictiveHibernateModel(string modelPath)
        {
            learningModel = LearningModel.LoadFromFilePath(modelPath);
            // create a learningModelSession
            learningModelSession = new LearningModelSession(learningModel);
        }

        public PredictiveHibernateModel(Stream modelStream)
        {
            //Copy Model to RandomAccessStream as needed by CreateFromStream()
            using (var stream = new InMemoryRandomAccessStream())
            {
                // The constructor cannot await, so the copy is waited on synchronously.
                // LoadFromStream needs a RandomAccessStreamReference, which is why the model bytes
                // go into an in-memory stream first.
                RandomAccessStream.CopyAsync(modelStream.AsRandomAccessStream(), stream).GetAwaiter().GetResult();
                // The model must be loaded inside the using block, before the in-memory stream is
                // disposed.
                learningModel = LearningModel.LoadFromStream(RandomAccessStreamReference.CreateFromStream(stream));
            }
            // create a learningModelSession
            learningModelSession = new LearningModelSession(learningModel);
        }

        /// <summary>
        /// Never throws from evaluation. Any failure is traced and turned into a null return, so
        /// callers must check for null before reading label or probabilities.
        /// </summary>
        public ModelOutput EvaluateModel(ModelInput modelInputs)
        {
            ModelOutput modelOutput = new ModelOutput();

            try
            {
                // evaluate the model and get the result
                modelOutput = GenerateOutputs(modelInputs);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
                Trace.WriteLine("WARNING: PH - ML model could not complete prediction - ML model loading may not be complete");
                modelOutput = null;
            }

            return modelOutput;
        }

        /// <summary>
        /// Throws on any failure. The names passed to Bind must match the model's input names
        /// exactly, including the per-window names built in the loops below.
        /// </summary>
        public ModelOutput GenerateOutputs(ModelInput input)
        {
            // set up learningModelBinding
            LearningModelBinding learningModelBinding = new LearningModelBinding(learningModelSession);

            //Scalar Inputs
            learningModelBinding.Bind("ScreenOffEnterReason", input.TensorizeStringForInput(input.screenOffEnterReason));
            learningModelBinding.Bind("IsPowerSourceAc", input.TensorizeBoolForInput(input.isPowerSourceAc));
            learningModelBinding.Bind("IsAudioActive", input.TensorizeBoolForInput(input.isAudioActive));
            learningModelBinding.Bind("IsHibernateEnabled", input.TensorizeBoolForInput(input.isHibernateEnabled));
            learningModelBinding.Bind("IsEnergySaverActive", input.TensorizeBoolForInput(input.isEnergySaverActive));
            learningModelBinding.Bind("HibernateTimeoutSettingInSec", input.TensorizeInt64ForInput(input.hibernateTimeoutSettingInSec));
            learningModelBinding.Bind("HibernateBudgetPercentage", input.TensorizeInt64ForInput(input.hibernateBudgetPercentage));
            learningModelBinding.Bind("EntryBatteryRemainingCapacity", input.TensorizeInt64ForInput(input.entryBatteryRemainingCapacity));
            learningModelBinding.Bind("EntryBatteryFullCapacity", input.TensorizeInt64ForInput(input.entryBatteryFullCapacity));
            learningModelBinding.Bind("DOW", input.TensorizeStringForInput(input.dayOfWeek));
            learningModelBinding.Bind("HOD", input.TensorizeStringForInput(input.hourOfDay));
            learningModelBinding.Bind("IsCommercial", input.TensorizeBoolForInput(input.isCommercial));
            learningModelBinding.Bind("IsEducation", input.TensorizeBoolForInput(input.isEducation));
            learningModelBinding.Bind("ProductName", input.TensorizeStringForInput(input.productName));
            learningModelBinding.Bind("ProductLine", input.TensorizeStringForInput(input.productLine));

            //Vector Inputs
            for (int i = 0; i < ModelInput.isUserActiveIndices.Length; i++)
                learningModelBinding.Bind("IsUserActive_" + ModelInput.isUserActiveIndices[i].ToString(),
                    input.TensorizeBoolForInput(input.isUserActive[i]));

            // Same naming as the loop above: position 0 holds 1, so bit 0 of isOnAc is bound as
            // "IsOnAc_1".
            for (int i = 0; i < ModelInput.isOnAcIndices.Length; i++)
                 learningModelBinding.Bind("IsOnAc_" + ModelInput.isOnAcIndices[i].ToString(),
                     input.TensorizeBoolForInput(input.isOnAc[i]));

            // do the evaluation
            string correlationID = "RunId"; // can be anything
            LearningModelEvaluationResult results = learningModelSession.Evaluate(learningModelBinding, correlationID);

            //output structure 
            ModelOutput modelOutput = new ModelOutput();

            // The probability output is read as a sequence of label-to-probability maps. With one
            // input row only entry 0 is used, and keys 0 and 1 must both be present or the indexer
            // throws.
            var probabilitiesList = results.Outputs["output_probability"] as IList<IDictionary<long, float>>;
            IList<long> outputValues = (results.Outputs["output_label"] as TensorInt64Bit)
                .GetAsVectorView()
                .ToList();

            // One input row gives one predicted label, taken from the first element.
            modelOutput.label = outputValues.ElementAt(0);

            // probabilities[0] holds the probability for label key 0, and probabilities[1] the one
            // for key 1.
            modelOutput.probabilities[0] = probabilitiesList[0][0];
            modelOutput.probabilities[1] = probabilitiesList[0][1];

            return modelOutput;
        }


        public static string ConvertDayOfWeekToString(DayOfWeek dayOfWeekValue)
        {
            // DayOfWeek numbers Sunday as 0, and this overload maps it to 7. Monday..Saturday give
            // "1".."6" and Sunday gives "7".
            return ((int)dayOfWeekValue == 0)? ((int)DayOfWeek.Sunday + 7).ToString() : ((int)dayOfWeekValue).ToString();
        }


        /// <summary>
        /// Passes the number through unchanged, with no Sunday remap: 0 stays "0", unlike the
        /// DayOfWeek overload.
        /// </summary>
        public static string ConvertDayOfWeekToString(int dayOfWeekValue)
        {
            return dayOfWeekValue.ToString();
        }

        public static string ConvertHourOfDayToString(int hourOfDayValue)
        {
            // "D2" pads to two digits, so hour 7 becomes "07" and 13 stays "13".
            return hourOfDayValue.ToString("D2"); 
        }

        public void Dispose()
        {
            learningModel.Dispose();
            learningModelSession.Dispose();
        }


    }
}
