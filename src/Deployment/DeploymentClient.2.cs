using System;

using BRADEDEX.UpdateInfo;

namespace BRADEDEX.Deployment
{
    public delegate void DeploymentProgressHandler(Object sender, DeploymentClientEventArgs e);
}
