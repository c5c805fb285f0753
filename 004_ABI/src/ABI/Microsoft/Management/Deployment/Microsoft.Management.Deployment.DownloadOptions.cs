/*
 * Converts DownloadOptions objects to and from native interface pointers for WinRT calls, either
 * one at a time or as arrays. Every outgoing path builds a reference keyed to the
 * IDownloadOptionsMethods IID, and each has a matching dispose method that releases what it
 * produced. Incoming pointers go through FromAbi, and the array readers reuse it for every
 * element. The attribute class below rebuilds the managed wrapper when the runtime meets a native
 * instance.
 */
using System;
using System.Runtime.CompilerServices;

namespace ABI.Microsoft.Management.Deployment
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public struct DownloadOptions
    {
        /// <summary>
        /// A null object yields a null reference without calling the helper. Otherwise the
        /// reference is requested for the interface IID with preferComInterface set, and the caller
        /// releases it through DisposeMarshaler.
        /// </summary>
        public static global::WinRT.IObjectReference CreateMarshaler(global::Microsoft.Management.Deployment.DownloadOptions obj) { return obj is not null ? global::WinRT.MarshalInspectable<global::Microsoft.Management.Deployment.DownloadOptions>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, global::ABI.Microsoft.Management.Deployment.IDownloadOptionsMethods.IID, preferComInterface: true) : null; }
        public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::Microsoft.Management.Deployment.DownloadOptions obj) { return global::WinRT.MarshalInspectable<object>.CreateMarshaler2(obj as object, global::ABI.Microsoft.Management.Deployment.IDownloadOptionsMethods.IID, preferComInterface: true); }
        /// <summary>
        /// Null gives a zero pointer without calling the helper.
        /// </summary>
        public static nint GetAbi(global::WinRT.IObjectReference value) { return value is not null ? global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value) : default; }
        public static global::Microsoft.Management.Deployment.DownloadOptions FromAbi(nint thisPtr) { return global::Microsoft.Management.Deployment.DownloadOptions.FromAbi(thisPtr); }
        /// <summary>
        /// Zero comes back for null. Otherwise Detach takes the raw pointer out of the
        /// ObjectReferenceValue, so the caller owns it and frees it with DisposeAbi.
        /// </summary>
        public static nint FromManaged(global::Microsoft.Management.Deployment.DownloadOptions obj) => obj is not null ? CreateMarshaler2(obj).Detach() : default;
        /// <summary>
        /// Every element goes through CreateMarshaler2, so the result holds one reference per
        /// element and must be freed with DisposeMarshalerArray.
        /// </summary>
        public static global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.DownloadOptions>.MarshalerArray CreateMarshalerArray(global::Microsoft.Management.Deployment.DownloadOptions[] array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.DownloadOptions>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static (int length, nint data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.DownloadOptions>.GetAbiArray(box);
        /// <summary>
        /// Builds a new managed array by passing each element pointer in the box to FromAbi.
        /// </summary>
        public static global::Microsoft.Management.Deployment.DownloadOptions[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.DownloadOptions>.FromAbiArray(box, FromAbi);
        public static void CopyAbiArray(global::Microsoft.Management.Deployment.DownloadOptions[] array, object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.DownloadOptions>.CopyAbiArray(array, box, FromAbi);
        public static (int length, nint data) FromManagedArray(global::Microsoft.Management.Deployment.DownloadOptions[] array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.DownloadOptions>.FromManagedArray(array, (o) => FromManaged(o));
        public static void DisposeMarshaler(global::WinRT.IObjectReference value) => global::WinRT.MarshalInspectable<object>.DisposeMarshaler(value);
        public static void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.DownloadOptions>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.DownloadOptions>.DisposeMarshalerArray(array);
        public static void DisposeAbi(nint abi) => global::WinRT.MarshalInspectable<object>.DisposeAbi(abi);
        public static void DisposeAbiArray(object box) => global::WinRT.MarshalInspectable<object>.DisposeAbiArray(box);
    }

    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class DownloadOptionsRcwFactoryAttribute : global::WinRT.WinRTImplementationTypeRcwFactoryAttribute
    {
        /// <summary>
        /// Wraps the native instance's object reference in a new managed DownloadOptions, so the
        /// runtime hands out a typed object instead of a bare inspectable.
        /// </summary>
        public override object CreateInstance(global::WinRT.IInspectable inspectable) => new global::Microsoft.Management.Deployment.DownloadOptions(inspectable.ObjRef);

        public DownloadOptionsRcwFactoryAttribute() { }
    }
}
