using APIServices.Interfaces;

namespace APIServices.Implementations;

// Registered in the client but never called: no members. The HttpClient is taken as DI hands it.
public class VideoClipApi : IVideoClipApi
{
    public VideoClipApi(HttpClient http) { }
}

public class WebCamApi : IWebCamApi
{
    public WebCamApi(HttpClient http) { }
}

public class CognitiveMlApi : ICognitiveMlApi
{
    public CognitiveMlApi(HttpClient http) { }
}

public class CrudServiceApi<T> : ICrudServiceApi<T>
{
    public CrudServiceApi(HttpClient http) { }
}
