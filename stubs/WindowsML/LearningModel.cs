// Stand-in for Windows ML (Microsoft.AI.MachineLearning), which is Windows-only:
// the same names, handing the work on to ONNX Runtime (Microsoft.ML.OnnxRuntime).
using Microsoft.ML.OnnxRuntime;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Storage.Streams;

namespace Microsoft.AI.MachineLearning
{
    /// <summary>
    /// An ONNX model read from a file or a stream.
    /// </summary>
    public sealed class LearningModel : IDisposable
    {
        internal byte[] ModelBytes { get; }

        private LearningModel(byte[] modelBytes)
        {
            ModelBytes = modelBytes;
        }

        public static LearningModel LoadFromFilePath(string filePath)
        {
            return new LearningModel(System.IO.File.ReadAllBytes(filePath));
        }

        public static LearningModel LoadFromStream(RandomAccessStreamReference modelStream)
        {
            return new LearningModel(modelStream.Stream.ToArray());
        }

        /// <summary>
        /// Releases nothing in this stub, unlike the Windows ML class, which frees the loaded model
        /// on disposal.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class LearningModelSession : IDisposable
    {
        private readonly InferenceSession session;

        public LearningModelSession(LearningModel model)
        {
            session = new InferenceSession(model.ModelBytes);
        }

        /// <summary>
        /// Runs the model on the bound inputs; int64 and float tensors come back as TensorInt64Bit and TensorFloat,
        /// a sequence of maps as IList&lt;IDictionary&lt;long, float&gt;&gt;.
        /// </summary>
        public LearningModelEvaluationResult Evaluate(LearningModelBinding bindings, string correlationId)
        {
            List<NamedOnnxValue> inputs = bindings.Inputs.Select(b => b.Value.ToOnnxValue(b.Key)).ToList();
            Dictionary<string, object> outputs = new Dictionary<string, object>();
            using (IDisposableReadOnlyCollection<DisposableNamedOnnxValue> results = session.Run(inputs))
            {
                foreach (DisposableNamedOnnxValue result in results)
                {
                    outputs[result.Name] = ToOutput(result);
                }
            }
            return new LearningModelEvaluationResult(outputs);
        }

        private static object ToOutput(NamedOnnxValue value)
        {
            switch (value.ValueType)
            {
                case OnnxValueType.ONNX_TYPE_SEQUENCE:
                    return value.AsEnumerable<NamedOnnxValue>().Select(v => (IDictionary<long, float>)ToOutput(v)).ToList();
                case OnnxValueType.ONNX_TYPE_MAP:
                    return new Dictionary<long, float>(value.AsDictionary<long, float>());
                default:
                    if (value.Value is Microsoft.ML.OnnxRuntime.Tensors.Tensor<long> longs)
                    {
                        return TensorInt64Bit.CreateFromArray(longs.Dimensions.ToArray().Select(d => (long)d), longs.ToArray());
                    }
                    if (value.Value is Microsoft.ML.OnnxRuntime.Tensors.Tensor<float> floats)
                    {
                        return TensorFloat.CreateFromArray(floats.Dimensions.ToArray().Select(d => (long)d), floats.ToArray());
                    }
                    // Any other output, such as a string or boolean tensor, throws here, whereas
                    // Windows ML returns those tensor kinds too.
                    throw new NotSupportedException("Output type not supported: " + value.Name);
            }
        }

        public void Dispose()
        {
            session.Dispose();
        }
    }

    /// <summary>
    /// The named tensors bound as a session's inputs.
    /// </summary>
    public sealed class LearningModelBinding
    {
        internal Dictionary<string, ITensor> Inputs { get; } = new Dictionary<string, ITensor>();

        public LearningModelBinding(LearningModelSession session)
        {
        }

        public void Bind(string name, object value)
        {
            // Accepts only ITensor values here and throws InvalidCastException for anything else,
            // while Windows ML also binds images and other value kinds.
            Inputs[name] = (ITensor)value;
        }
    }

    public sealed class LearningModelEvaluationResult
    {
        public IReadOnlyDictionary<string, object> Outputs { get; }

        internal LearningModelEvaluationResult(IReadOnlyDictionary<string, object> outputs)
        {
            Outputs = outputs;
        }
    }
}
