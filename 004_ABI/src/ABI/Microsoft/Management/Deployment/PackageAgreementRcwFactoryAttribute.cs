/*
 * CreateInstance wraps the given inspectable's existing object reference in a new projected
 * object, giving a native object its managed wrapper.
 */
namespace ABI.Microsoft.Management.Deployment;

[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class PackageAgreementRcwFactoryAttribute : global::WinRT.WinRTImplementationTypeRcwFactoryAttribute
{
    public override object CreateInstance(global::WinRT.IInspectable inspectable) => new global::Microsoft.Management.Deployment.PackageAgreement(inspectable.ObjRef);
}
