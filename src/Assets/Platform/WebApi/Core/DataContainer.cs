/*
 * Generic holder that wraps one value of type T in a settable Data property.
 */
namespace Assets.Platform.WebApi.Core
{
    public class DataContainer<T>
    {
        public DataContainer()
        {

        }

        public DataContainer(T data)
        {
            Data = data;
        }

        public T Data { get; set; }
    }
}
