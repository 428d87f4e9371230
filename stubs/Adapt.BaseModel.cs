// Stand-in for the maker's common base-model library (Brimerel.Adapt.BaseModel): the result
// wrapper that the gateway client and the web-facing managers return.
namespace Brimerel.Adapt.BaseModel
{
    public class BaseResult<T>
    {
        public T Result { get; set; }
        public string Error { get; set; }
        public bool IsSuccess { get; set; }
    }

    public class NullResult
    {
    }
}
