namespace APIServices.Interfaces;

// Registered in the client but never called: no members.
public interface IVideoClipApi { }

public interface IWebCamApi { }

public interface ICognitiveMlApi { }

public interface ICrudServiceApi<T> { }
