/*
 * Marshals FindPackagesOptions objects to and from WinRT interface pointers for the
 * IFindPackagesOptionsMethods IID. Outgoing conversion either keeps a reference inside a marshaler
 * or detaches a raw pointer, and the array methods apply one of these per element. Every such
 * result has to be released with its matching dispose method. Incoming pointers, single or in a
 * box, are turned into managed objects through FromAbi. The factory attribute lets the runtime
 * create the managed wrapper from a native inspectable.
 */
using System;
using System.Runtime.CompilerServices;

namespace ABI.Microsoft.Management.Deployment
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public struct FindPackagesOptions
    {
        /// <summary>
        /// Null in gives null out. Otherwise a reference for the interface IID is created with
        /// preferComInterface true, to be released through DisposeMarshaler.
        /// </summary>
        public static global::WinRT.IObjectReference CreateMarshaler(global::Microsoft.Management.Deployment.FindPackagesOptions obj) { return obj is not null ? global::WinRT.MarshalInspectable<global::Microsoft.Management.Deployment.FindPackagesOptions>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, global::ABI.Microsoft.Management.Deployment.IFindPackagesOptionsMethods.IID, preferComInterface: true) : null; }
        public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::Microsoft.Management.Deployment.FindPackagesOptions obj) { return global::WinRT.MarshalInspectable<object>.CreateMarshaler2(obj as object, global::ABI.Microsoft.Management.Deployment.IFindPackagesOptionsMethods.IID, preferComInterface: true); }
        public static nint GetAbi(global::WinRT.IObjectReference value) { return value is not null ? global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value) : default; }
        /// <summary>
        /// Conversion from a native pointer is left entirely to the projected class's own FromAbi.
        /// </summary>
        public static global::Microsoft.Management.Deployment.FindPackagesOptions FromAbi(nint thisPtr) { return global::Microsoft.Management.Deployment.FindPackagesOptions.FromAbi(thisPtr); }
        /// <summary>
        /// Null maps to zero. The detached pointer from CreateMarshaler2 belongs to the caller and
        /// is freed with DisposeAbi.
        /// </summary>
        public static nint FromManaged(global::Microsoft.Management.Deployment.FindPackagesOptions obj) => obj is not null ? CreateMarshaler2(obj).Detach() : default;
        /// <summary>
        /// Builds one CreateMarshaler2 reference per element, and DisposeMarshalerArray frees them
        /// all.
        /// </summary>
        public static global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.FindPackagesOptions>.MarshalerArray CreateMarshalerArray(global::Microsoft.Management.Deployment.FindPackagesOptions[] array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.FindPackagesOptions>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static (int length, nint data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.FindPackagesOptions>.GetAbiArray(box);
        public static global::Microsoft.Management.Deployment.FindPackagesOptions[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.FindPackagesOptions>.FromAbiArray(box, FromAbi);
        public static void CopyAbiArray(global::Microsoft.Management.Deployment.FindPackagesOptions[] array, object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.FindPackagesOptions>.CopyAbiArray(array, box, FromAbi);
        /// <summary>
        /// Detaches a pointer for every element through FromManaged and returns the count together
        /// with the data pointer. The result is freed with DisposeAbiArray.
        /// </summary>
        public static (int length, nint data) FromManagedArray(global::Microsoft.Management.Deployment.FindPackagesOptions[] array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.FindPackagesOptions>.FromManagedArray(array, (o) => FromManaged(o));
        public static void DisposeMarshaler(global::WinRT.IObjectReference value) => global::WinRT.MarshalInspectable<object>.DisposeMarshaler(value);
        public static void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.FindPackagesOptions>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.FindPackagesOptions>.DisposeMarshalerArray(array);
        public static void DisposeAbi(nint abi) => global::WinRT.MarshalInspectable<object>.DisposeAbi(abi);
        public static void DisposeAbiArray(object box) => global::WinRT.MarshalInspectable<object>.DisposeAbiArray(box);
    }

    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class FindPackagesOptionsRcwFactoryAttribute : global::WinRT.WinRTImplementationTypeRcwFactoryAttribute
    {
        /// <summary>
        /// Wraps the native inspectable's ObjRef in a new managed FindPackagesOptions, giving the
        /// runtime a typed object.
        /// </summary>
        public override object CreateInstance(global::WinRT.IInspectable inspectable) => new global::Microsoft.Management.Deployment.FindPackagesOptions(inspectable.ObjRef);

        public FindPackagesOptionsRcwFactoryAttribute() { }
    }
}
