/*
 * Asset bundle resource that keeps the raw downloaded bytes and can decrypt them. It always passes
 * true as the last base constructor argument.
 */
using System;

//--------------------//
internal class RawDataResource : AssetBundleResource
{
    #region Constructor-Destructor
    public RawDataResource(string url, ResourceManager resourceManager, ILogger logger, LoadingScheduler scheduler, AppConfig cfg, bool decrypt) : base(url, resourceManager, logger, scheduler, cfg, true)
    {
        this.decrypt = decrypt;
    }
    #endregion

    #region Properties
    public override byte[] Bytes
    {
        get
        {
            return bytes;
        }
    }
    #endregion

    protected override void OnComplete(object sender, System.EventArgs e)
    {
        AssetBundleLoader loader = sender as AssetBundleLoader;
        // The bytes are taken, and decrypted if asked, before the loader is released. A missing
        // loader, request or byte array reports an error instead.
        if (loader != null && loader.WWW != null && loader.WWW.bytes != null) {
            bytes = loader.WWW.bytes;
            if (decrypt) {
                bytes = Utils.Decrypt(bytes);
            }
            ReleaseLoaderObject(loader);
            base.FireOnReady();
        } else {
            base.FireOnError();
        }
    }

    private byte[] bytes;
    private bool decrypt;
}
