using System;
using System.IO;
using System.Xml;

/// <summary>
/// Base of everything the ResourceManager hands out: its url, the loaded data, and the events that
/// tell listeners it is ready or has failed. CustomData is free for the caller, for example the
/// name that an error handler logs.
/// </summary>
internal abstract class IResource
{
    private ILogger logger;

    protected IResource(ILogger logger)
    {
        this.logger = logger;
    }

    public event EventHandler OnReady;
    public event EventHandler OnError;
    public event EventHandler OnLoaded;

    public object CustomData { get; set; }

    public abstract string Url { get; }

    public abstract object Data { get; }

    /// <summary>
    /// The raw bytes of a data file; null for a resource that holds no raw data.
    /// </summary>
    public virtual byte[] Bytes
    {
        get { return null; }
    }

    /// <summary>
    /// Bytes parsed as an XML document, anew on each call.
    /// </summary>
    public XmlDocument Xml
    {
        get
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(new MemoryStream(Bytes));
            return xml;
        }
    }

    public abstract void Load();

    protected virtual void FireOnReady()
    {
        if (OnReady != null)
            OnReady(this, EventArgs.Empty);
    }

    protected virtual void FireOnError()
    {
        if (OnError != null)
            OnError(this, EventArgs.Empty);
    }

    protected virtual void FireOnLoaded()
    {
        if (OnLoaded != null)
            OnLoaded(this, EventArgs.Empty);
    }
}
