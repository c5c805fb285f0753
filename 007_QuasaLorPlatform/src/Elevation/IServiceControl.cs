namespace QuasaLor.Platform.Elevation;

/// <summary>Stops and starts Windows services by name.</summary>
public interface IServiceControl
{
    /// <summary>False when the service was not running, so it was not stopped.</summary>
    bool Stop(string service);

    void Start(string service);
}
