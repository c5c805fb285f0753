/*
 * Marshals the projected class across the WinRT boundary in both directions, for single objects
 * and arrays. Outbound calls create native references for the interface named by the IID, while
 * inbound calls rebuild managed objects through the projected class's FromAbi. The struct keeps no
 * state; every member is a one-line hand-off to MarshalInspectable or MarshalInterfaceHelper.
 */
namespace ABI.Microsoft.Management.Deployment;

[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
public unsafe struct PackageAgreement
{
    /// <summary>
    /// A null object gives a null reference without touching the helper; a non-null one gets a new
    /// reference that DisposeMarshaler releases.
    /// </summary>
    public static global::WinRT.IObjectReference CreateMarshaler(global::Microsoft.Management.Deployment.PackageAgreement obj) => obj is not null ? global::WinRT.MarshalInspectable<global::Microsoft.Management.Deployment.PackageAgreement>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, global::ABI.Microsoft.Management.Deployment.IPackageAgreementMethods.IID, true) : default;
    /// <summary>
    /// FromManaged and CreateMarshalerArray are built on this variant, and null is passed to the
    /// helper unchecked.
    /// </summary>
    public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::Microsoft.Management.Deployment.PackageAgreement obj) => global::WinRT.MarshalInspectable<object>.CreateMarshaler2(obj, global::ABI.Microsoft.Management.Deployment.IPackageAgreementMethods.IID, true);
    public static nint GetAbi(global::WinRT.IObjectReference value) => value is not null ? global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value) : default;
    public static global::Microsoft.Management.Deployment.PackageAgreement FromAbi(nint thisPtr) => global::Microsoft.Management.Deployment.PackageAgreement.FromAbi(thisPtr);
    /// <summary>
    /// The returned pointer carries its own reference, because Detach keeps the temporary value
    /// from releasing it; pass it to DisposeAbi when done. Null yields a zero pointer.
    /// </summary>
    public static nint FromManaged(global::Microsoft.Management.Deployment.PackageAgreement obj) => obj is not null ? global::ABI.Microsoft.Management.Deployment.PackageAgreement.CreateMarshaler2(obj).Detach() : default;
    public static global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageAgreement>.MarshalerArray CreateMarshalerArray(global::Microsoft.Management.Deployment.PackageAgreement[] array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageAgreement>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
    public static (int length, nint data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageAgreement>.GetAbiArray(box);
    public static global::Microsoft.Management.Deployment.PackageAgreement[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageAgreement>.FromAbiArray(box, global::ABI.Microsoft.Management.Deployment.PackageAgreement.FromAbi);
    /// <summary>
    /// Fills the caller's existing array from the boxed native data instead of returning a new one,
    /// converting each element with FromAbi.
    /// </summary>
    public static void CopyAbiArray(global::Microsoft.Management.Deployment.PackageAgreement[] array, object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageAgreement>.CopyAbiArray(array, box, global::ABI.Microsoft.Management.Deployment.PackageAgreement.FromAbi);
    /// <summary>
    /// Converts each element with FromManaged, so every pointer in the result holds a reference;
    /// release them with DisposeAbiArray.
    /// </summary>
    public static (int length, nint data) FromManagedArray(global::Microsoft.Management.Deployment.PackageAgreement[] array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageAgreement>.FromManagedArray(array, (o) => FromManaged(o));
    public static void DisposeMarshaler(global::WinRT.IObjectReference value) => global::WinRT.MarshalInspectable<object>.DisposeMarshaler(value);
    public static void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageAgreement>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageAgreement>.DisposeMarshalerArray(array);
    public static void DisposeAbi(nint abi) => global::WinRT.MarshalInspectable<object>.DisposeAbi(abi);
    public static void DisposeAbiArray(object box) => global::WinRT.MarshalInspectable<object>.DisposeAbiArray(box);
}
