/*
 * Resource whose data is decoded from a JSON string in the constructor, so Load has nothing to do
 * and Url is always empty.
 */
using UnityEngine;

internal class JsonResource : IResource
{
    public JsonResource(ILogger logger, string json) : base(logger)
    {
        data = JSON.JsonDecode(json);
    }

    public override void Load() { /*do nothing*/ }
    
    public override object Data
    {
        get
        {
            return data;
        }
    }
    
    public override string Url
    {
        get
        {
            return string.Empty;
        }
    }
    private object data;
}
