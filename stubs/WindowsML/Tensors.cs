// Stand-in for the tensor types of Windows ML (Microsoft.AI.MachineLearning), held as ONNX Runtime tensors.
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AI.MachineLearning
{
    /// <summary>
    /// Unlike Windows ML's ITensor, which exposes the tensor kind and shape, this stub's interface
    /// only offers ToOnnxValue, which wraps the held array in an ONNX Runtime DenseTensor.
    /// </summary>
    public interface ITensor
    {
        NamedOnnxValue ToOnnxValue(string name);
    }

    public abstract class TensorBase<T> : ITensor
    {
        private readonly T[] data;
        private readonly int[] shape;

        protected TensorBase(T[] data, IEnumerable<long> shape)
        {
            this.data = data;
            this.shape = shape.Select(d => (int)d).ToArray();
        }

        public IReadOnlyList<T> GetAsVectorView()
        {
            return data;
        }

        public NamedOnnxValue ToOnnxValue(string name)
        {
            return NamedOnnxValue.CreateFromTensor(name, new DenseTensor<T>(data, shape));
        }
    }

    public sealed class TensorFloat : TensorBase<float>
    {
        private TensorFloat(float[] data, IEnumerable<long> shape) : base(data, shape) { }
        public static TensorFloat CreateFromArray(IEnumerable<long> shape, float[] data) => new TensorFloat(data, shape);
    }

    public sealed class TensorInt64Bit : TensorBase<long>
    {
        private TensorInt64Bit(long[] data, IEnumerable<long> shape) : base(data, shape) { }
        public static TensorInt64Bit CreateFromArray(IEnumerable<long> shape, long[] data) => new TensorInt64Bit(data, shape);
    }

    public sealed class TensorString : TensorBase<string>
    {
        private TensorString(string[] data, IEnumerable<long> shape) : base(data, shape) { }
        public static TensorString CreateFromArray(IEnumerable<long> shape, string[] data) => new TensorString(data, shape);
    }

    public sealed class TensorBoolean : TensorBase<bool>
    {
        private TensorBoolean(bool[] data, IEnumerable<long> shape) : base(data, shape) { }
        public static TensorBoolean CreateFromArray(IEnumerable<long> shape, bool[] data) => new TensorBoolean(data, shape);
    }
}
