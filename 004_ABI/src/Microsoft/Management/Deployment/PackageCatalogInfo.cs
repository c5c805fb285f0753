/*
 * Wraps a native Windows Runtime object that describes a catalog and exposes its fields as
 * read-only properties. Every read is a call into native code. Most properties go through the base
 * interface held in _inner, but Explicit needs a second interface and Priority a third. References
 * to those two are queried from the native object only on first use and then cached in their own
 * fields. Construction, FromAbi, pointer-based equality, the lazy runtime dictionaries and
 * interface forwarding follow the same pattern as the other wrappers.
 */
namespace Microsoft.Management.Deployment
{
    using ABI.Microsoft.Management.Deployment;
    using global::System;
    using global::System.Collections.Concurrent;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.Runtime.InteropServices;
    using global::System.Threading;
    using global::System.Threading.Tasks;
    using global::WinRT;
    using global::WinRT.Interop;

    [WindowsRuntimeType("Microsoft.Management.Deployment")]
    [WindowsRuntimeHelperType(typeof(global::ABI.Microsoft.Management.Deployment.PackageCatalogInfo))]
    [global::ABI.Microsoft.Management.Deployment.PackageCatalogInfoRcwFactory]
    [ProjectedRuntimeClass(typeof(IPackageCatalogInfo))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(WindowsPackageManagerContract), 65536U)]
    public sealed partial class PackageCatalogInfo : ICustomQueryInterface, IWinRTObject, IDynamicInterfaceCastable, global::System.Runtime.InteropServices.Marshalling.IUnmanagedVirtualMethodTableProvider
    {
        /// <summary>
        /// Native pointer of the base interface reference. Equality and hashing below use it.
        /// </summary>
        private nint ThisPtr
        {
            get
            {
                if (_inner is IObjectReference __inner)
                {
                    return __inner.ThisPtr;
                }

                return ((IWinRTObject)this).NativeObject.ThisPtr;
            }
        }

        private IObjectReference _objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo
        {
            get
            {
                return _inner;
            }
        }

        /// <summary>
        /// Cached reference to the second interface. It stays null until Explicit is first read.
        /// </summary>
        private IObjectReference ___objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo2;

        private IObjectReference Make___objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo2()
        {
            // Queries the native object for the second interface and stores the result only if the
            // field is still null. If two threads race, the later result is dropped and both
            // return the reference already stored.
            System.Threading.Interlocked.CompareExchange(ref ___objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo2, ((IWinRTObject) this).NativeObject.As<global::WinRT.Interop.IUnknownVftbl>(global::ABI.Microsoft.Management.Deployment.IPackageCatalogInfo2Methods.IID), null);
            return ___objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo2;
        }

        /// <summary>
        /// Cached reference to the third interface. It stays null until Priority is first read.
        /// </summary>
        private IObjectReference ___objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo3;

        private IObjectReference Make___objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo3()
        {
            // Same lazy compare-exchange query as for the second interface, here keyed by the
            // third interface's IID.
            System.Threading.Interlocked.CompareExchange(ref ___objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo3, ((IWinRTObject) this).NativeObject.As<global::WinRT.Interop.IUnknownVftbl>(global::ABI.Microsoft.Management.Deployment.IPackageCatalogInfo3Methods.IID), null);
            return ___objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo3;
        }

        /// <summary>
        /// Reads the cached field first, so the native query runs only while the field is still
        /// null.
        /// </summary>
        private IObjectReference _objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo2
        {
            get => ___objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo2 ?? Make___objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo2();
        }

        /// <summary>
        /// Same check-then-create accessor for the third interface. Once the field is set, later
        /// reads cost no native query.
        /// </summary>
        private IObjectReference _objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo3
        {
            get => ___objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo3 ?? Make___objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo3();
        }

        public static unsafe PackageCatalogInfo FromAbi(IntPtr thisPtr)
        {
            // A zero pointer maps to null rather than to a wrapper.
            if (thisPtr == default)
            {
                return null;
            }

            return MarshalInspectable<PackageCatalogInfo>.FromAbi(thisPtr);
        }

        internal PackageCatalogInfo(IObjectReference objRef)
        {
            // Keeps only the base interface. The second and third interfaces are fetched later, on
            // demand, by their accessors.
            _inner = objRef.As(global::ABI.Microsoft.Management.Deployment.IPackageCatalogInfoMethods.IID);
        }

        public unsafe global::System.String Argument
        {
            get
            {
                // Like every getter here, this one makes a fresh native call with no managed
                // cache, so each read reaches native code again.
                return global::ABI.Microsoft.Management.Deployment.IPackageCatalogInfoMethods.get_Argument(_objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo);
            }
        }

        public unsafe global::System.Boolean Explicit
        {
            get
            {
                // Along with Priority, one of only two properties that go through a newer
                // interface. Its first read triggers the lazy query for the second interface.
                return global::ABI.Microsoft.Management.Deployment.IPackageCatalogInfo2Methods.get_Explicit(_objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo2);
            }
        }

        public unsafe global::System.String Id
        {
            get
            {
                return global::ABI.Microsoft.Management.Deployment.IPackageCatalogInfoMethods.get_Id(_objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo);
            }
        }

        public unsafe global::System.DateTimeOffset LastUpdateTime
        {
            get
            {
                return global::ABI.Microsoft.Management.Deployment.IPackageCatalogInfoMethods.get_LastUpdateTime(_objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo);
            }
        }

        public unsafe global::System.String Name
        {
            get
            {
                return global::ABI.Microsoft.Management.Deployment.IPackageCatalogInfoMethods.get_Name(_objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo);
            }
        }

        public unsafe global::Microsoft.Management.Deployment.PackageCatalogOrigin Origin
        {
            get
            {
                return global::ABI.Microsoft.Management.Deployment.IPackageCatalogInfoMethods.get_Origin(_objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo);
            }
        }

        public unsafe global::System.Int32 Priority
        {
            get
            {
                // The first read queries the native object for the third interface before calling
                // through it. Later reads reuse the cached reference.
                return global::ABI.Microsoft.Management.Deployment.IPackageCatalogInfo3Methods.get_Priority(_objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo3);
            }
        }

        public unsafe global::Microsoft.Management.Deployment.PackageCatalogTrustLevel TrustLevel
        {
            get
            {
                return global::ABI.Microsoft.Management.Deployment.IPackageCatalogInfoMethods.get_TrustLevel(_objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo);
            }
        }

        public unsafe global::System.String Type
        {
            get
            {
                return global::ABI.Microsoft.Management.Deployment.IPackageCatalogInfoMethods.get_Type(_objRef_global__Microsoft_Management_Deployment_IPackageCatalogInfo);
            }
        }
        private bool IsOverridableInterface(in Guid iid) => false;

        /// <summary>
        /// Pointer equality with null as pointer zero. Two wrappers over one native object are
        /// equal even though they are different managed instances.
        /// </summary>
        public static bool operator ==(PackageCatalogInfo x, PackageCatalogInfo y) => (x?.ThisPtr ?? default) == (y?.ThisPtr ?? default);
        public static bool operator !=(PackageCatalogInfo x, PackageCatalogInfo y) => !(x == y);
        public bool Equals(PackageCatalogInfo other) => this == other;
        public override bool Equals(object obj) => obj is PackageCatalogInfo o && this == o;
        /// <summary>
        /// Uses the same pointer as ==, keeping equal wrappers on one hash code.
        /// </summary>
        public override int GetHashCode() => ThisPtr.GetHashCode();

        bool IWinRTObject.HasUnwrappableNativeObject => true;
        IObjectReference IWinRTObject.NativeObject => _inner;
        private ConcurrentDictionary<RuntimeTypeHandle, IObjectReference> MakeQueryInterfaceCache()
        {
            // The compare-exchange keeps a single dictionary per wrapper when threads race on
            // first access. The losing thread's new dictionary is discarded.
            _ = Interlocked.CompareExchange(ref _queryInterfaceCache, new(), null);
            return _queryInterfaceCache;
        }

        ConcurrentDictionary<RuntimeTypeHandle, IObjectReference> IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();
        private ConcurrentDictionary<RuntimeTypeHandle, object> MakeAdditionalTypeData()
        {
            // Same race handling for the type-data dictionary. The field is read again after the
            // exchange so the stored winner is returned.
            _ = Interlocked.CompareExchange(ref _additionalTypeData, new(), null);
            return _additionalTypeData;
        }

        ConcurrentDictionary<RuntimeTypeHandle, object> IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();

        CustomQueryInterfaceResult global::System.Runtime.InteropServices.ICustomQueryInterface.GetInterface(ref Guid iid, out nint ppv)
        {
            ppv = default;
            // IInspectable goes to the runtime's default handling. No other IID is treated as
            // overridable, since IsOverridableInterface returns false.
            if (IsOverridableInterface(iid) || global::WinRT.Interop.IID.IID_IInspectable == iid)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
            }
            // Other IIDs are forwarded to the native object. A non-negative HRESULT marks success,
            // with the interface pointer set in ppv.
            if (((IWinRTObject)this).NativeObject.TryAs(iid, out ppv) >= 0)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.Handled;
            }
            return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
        }
    }
}
