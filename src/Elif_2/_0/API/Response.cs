namespace Elif_2._0.API
{
    /// <summary>
    /// Reply of the REST services: hasErrors tells that the call failed, body holds its data.
    /// </summary>
    public class Response<T>
    {
        public bool hasErrors { get; set; }
        public T body { get; set; }
    }
}
