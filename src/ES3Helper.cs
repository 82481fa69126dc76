using ES3Internal;

public static class ES3Helper
{
    /// <summary>
    /// False when there is no reference manager or the object has no reference id (-1).
    /// </summary>
    public static bool TryGefRefId(UnityEngine.Object obj, out long refId)
    {
        refId = -1;
        if (ES3ReferenceMgrBase.Current == null || !obj)
        {
            return false;
        }

        refId = ES3ReferenceMgrBase.Current.Get(obj);
        return refId != -1;
    }
}
