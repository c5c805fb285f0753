/*
 * CreateInstance gives a native object its managed wrapper by building the projected class around
 * the inspectable's existing object reference.
 */
namespace ABI.Microsoft.Management.Deployment;

[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class MicrosoftEntraIdAuthenticationInfoRcwFactoryAttribute : global::WinRT.WinRTImplementationTypeRcwFactoryAttribute
{
    public override object CreateInstance(global::WinRT.IInspectable inspectable) => new global::Microsoft.Management.Deployment.MicrosoftEntraIdAuthenticationInfo(inspectable.ObjRef);
}
