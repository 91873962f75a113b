/// <summary>
/// 下载管理, 这里只有下载时读写的bundle信息
/// </summary>
public class MiracleDownManager
{
    /// <summary>
    /// Plain record of one bundle: a name, a version number and a size.
    /// </summary>
    public class BundleDataInfo
    {
        public string bundleName;
        public long bundleVersion;
        public long bundleSize;
    }
}
