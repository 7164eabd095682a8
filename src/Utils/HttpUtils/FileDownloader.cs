using System;

namespace BRADEDEX.Utils.HttpUtils
{
    public delegate void DownloadProgressHandler(Object sender, DownloadEventArgs e);
}
