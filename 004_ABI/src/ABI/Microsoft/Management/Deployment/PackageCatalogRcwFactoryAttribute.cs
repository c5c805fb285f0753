/*
 * CreateInstance builds a new projected catalog object around the inspectable's existing object
 * reference, giving a native catalog its managed wrapper.
 */
namespace ABI.Microsoft.Management.Deployment;

[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class PackageCatalogRcwFactoryAttribute : global::WinRT.WinRTImplementationTypeRcwFactoryAttribute
{
    public override object CreateInstance(global::WinRT.IInspectable inspectable) => new global::Microsoft.Management.Deployment.PackageCatalog(inspectable.ObjRef);
}
