/*
 * Wraps four native Windows Runtime objects so managed code can use them: options and results for
 * editing a package catalog, and options and results for searching packages. Each wrapper keeps
 * one object reference to the native object's primary interface in `_inner`, and every property
 * forwards to a static ABI helper that takes that reference. The two options classes can be
 * created directly by activating a per-context cached activation factory. The two result classes
 * are only built around references that already exist. A secondary interface is queried lazily the
 * first time a property needs it, and equality, hashing and `QueryInterface` forwarding all work
 * from the native pointer.
 */
namespace Microsoft.Management.Deployment
{
    [global::WinRT.WindowsRuntimeTypeAttribute("Microsoft.Management.Deployment")]
    [global::WinRT.WindowsRuntimeHelperTypeAttribute(typeof(global::ABI.Microsoft.Management.Deployment.EditPackageCatalogOptions))]
    [global::ABI.Microsoft.Management.Deployment.EditPackageCatalogOptionsRcwFactory]
    [global::WinRT.ProjectedRuntimeClassAttribute(typeof(global::Microsoft.Management.Deployment.IEditPackageCatalogOptions))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 1835008u)]
    public sealed partial class EditPackageCatalogOptions : global::System.Runtime.InteropServices.ICustomQueryInterface, global::WinRT.IWinRTObject, global::System.Runtime.InteropServices.IDynamicInterfaceCastable, global::System.Runtime.InteropServices.Marshalling.IUnmanagedVirtualMethodTableProvider
    {
        /// <summary>
        /// Gives the raw native interface pointer that equality, hashing and constructor
        /// registration rely on. It reads `_inner` when set and otherwise goes through
        /// `NativeObject`, which in this class also returns `_inner`.
        /// </summary>
        private global::System.IntPtr ThisPtr => (object)_inner != null ? _inner.ThisPtr : ((global::WinRT.IWinRTObject)this).NativeObject.ThisPtr;
        /// <summary>
        /// The primary interface needs no separate query, because both constructors already obtain
        /// `_inner` for the `IEditPackageCatalogOptions` IID.
        /// </summary>
        private global::WinRT.IObjectReference _objRef_global__Microsoft_Management_Deployment_IEditPackageCatalogOptions => _inner;

        /// <summary>
        /// Queries the native object for the second interface and publishes the result with
        /// `CompareExchange`, which stores it only while the field is still null. If two threads
        /// race, both return whichever reference landed first, and the other thread's query result
        /// is never stored.
        /// </summary>
        private global::WinRT.IObjectReference Make___objRef_global__Microsoft_Management_Deployment_IEditPackageCatalogOptions2()
        {
            global::System.Threading.Interlocked.CompareExchange(ref ___objRef_global__Microsoft_Management_Deployment_IEditPackageCatalogOptions2, ((global::WinRT.IWinRTObject)this).NativeObject.As<global::WinRT.Interop.IUnknownVftbl>(global::ABI.Microsoft.Management.Deployment.IEditPackageCatalogOptions2Methods.IID), null);
            return ___objRef_global__Microsoft_Management_Deployment_IEditPackageCatalogOptions2;
        }
        /// <summary>
        /// Returns the cached second-interface reference, or creates it on first use, so the query
        /// happens only once `Priority` is touched.
        /// </summary>
        private global::WinRT.IObjectReference _objRef_global__Microsoft_Management_Deployment_IEditPackageCatalogOptions2 => ___objRef_global__Microsoft_Management_Deployment_IEditPackageCatalogOptions2 ?? Make___objRef_global__Microsoft_Management_Deployment_IEditPackageCatalogOptions2();

        /// <summary>
        /// Caches the activation factory statically, but reuses it only while `IsInCurrentContext`
        /// holds. Read from another context, it fetches a fresh factory by runtime class name and
        /// overwrites the cached one, so the field always holds the factory from the most recent
        /// context that asked.
        /// </summary>
        private static global::WinRT.IObjectReference _objRef_global__Microsoft_Management_Deployment_EditPackageCatalogOptions
        {
            get
            {
                var objRef = ___objRef_global__Microsoft_Management_Deployment_EditPackageCatalogOptions;
                if (objRef != null && objRef.IsInCurrentContext)
                    return objRef;
                return ___objRef_global__Microsoft_Management_Deployment_EditPackageCatalogOptions = global::WinRT.ActivationFactory.Get("Microsoft.Management.Deployment.EditPackageCatalogOptions");
            }
        }

        // Constructs an instance.
        public EditPackageCatalogOptions()
        {
            // Activates a new native instance through the factory and asks directly for the
            // primary interface IID. `_inner` is therefore ready for the property getters and
            // setters without another query.
            _inner = global::ABI.WinRT.Interop.IActivationFactoryMethods.ActivateInstanceUnsafe(_objRef_global__Microsoft_Management_Deployment_EditPackageCatalogOptions, global::ABI.Microsoft.Management.Deployment.IEditPackageCatalogOptionsMethods.IID);
            // Must run after `_inner` is assigned, because `ThisPtr` reads `_inner`. It links this
            // managed wrapper to that native pointer in the ComWrappers support layer.
            global::WinRT.ComWrappersSupport.RegisterObjectForInterface(this, ThisPtr);
            // Completes wrapper setup for the freshly activated `_inner`, after registration, so
            // both steps see the same reference.
            global::WinRT.ComWrappersHelper.Init(_inner, false);
        }

        // Fast ABI cast path
        public static Microsoft.Management.Deployment.EditPackageCatalogOptions FromAbi(global::System.IntPtr thisPtr) => (thisPtr == global::System.IntPtr.Zero) ? null : global::WinRT.MarshalInspectable<Microsoft.Management.Deployment.EditPackageCatalogOptions>.FromAbi(thisPtr);
        /// <summary>
        /// Wraps a reference that already exists instead of activating a new object, re-querying it
        /// for the primary interface. Unlike the public constructor, it performs no registration
        /// step.
        /// </summary>
        internal EditPackageCatalogOptions(global::WinRT.IObjectReference objRef)
        {
            _inner = objRef.As(global::ABI.Microsoft.Management.Deployment.IEditPackageCatalogOptionsMethods.IID);
        }

        /// <summary>
        /// Equality compares native pointers, not managed references, and a null operand counts as
        /// `IntPtr.Zero`. Two nulls are equal, null against a live wrapper is unequal, and two
        /// separate wrappers around the same native pointer are equal.
        /// </summary>
        public static bool operator ==(EditPackageCatalogOptions x, EditPackageCatalogOptions y) => ((object)x != null ? x.ThisPtr : global::System.IntPtr.Zero) == ((object)y != null ? y.ThisPtr : global::System.IntPtr.Zero);
        /// <summary>
        /// Defined as the exact negation of `==`, so the two operators never disagree.
        /// </summary>
        public static bool operator !=(EditPackageCatalogOptions x, EditPackageCatalogOptions y) => !(x == y);
        public bool Equals(EditPackageCatalogOptions other) => this == other;
        /// <summary>
        /// The type pattern makes any object of another type, or null, compare unequal before
        /// pointer comparison is reached.
        /// </summary>
        public override bool Equals(object obj) => obj is EditPackageCatalogOptions that && this == that;
        /// <summary>
        /// Hashes the same pointer that `==` compares, so wrappers that compare equal always
        /// produce equal hash codes.
        /// </summary>
        public override int GetHashCode() => ThisPtr.GetHashCode();

        /// <summary>
        /// Each get and set crosses to the native object, so the wrapper holds no copy of the
        /// value. Null is a legal value here because the type is a nullable bool.
        /// </summary>
        public global::System.Nullable<bool> Explicit
        {
            get => global::ABI.Microsoft.Management.Deployment.IEditPackageCatalogOptionsMethods.get_Explicit(_objRef_global__Microsoft_Management_Deployment_IEditPackageCatalogOptions);
            set => global::ABI.Microsoft.Management.Deployment.IEditPackageCatalogOptionsMethods.set_Explicit(_objRef_global__Microsoft_Management_Deployment_IEditPackageCatalogOptions, value);
        }
        /// <summary>
        /// Reads and writes go straight to the native object on every access, just like `Explicit`.
        /// </summary>
        public string Name
        {
            get => global::ABI.Microsoft.Management.Deployment.IEditPackageCatalogOptionsMethods.get_Name(_objRef_global__Microsoft_Management_Deployment_IEditPackageCatalogOptions);
            set => global::ABI.Microsoft.Management.Deployment.IEditPackageCatalogOptionsMethods.set_Name(_objRef_global__Microsoft_Management_Deployment_IEditPackageCatalogOptions, value);
        }

        /// <summary>
        /// Lives on the second interface, so the first get or set triggers the lazy query in
        /// `Make___objRef...IEditPackageCatalogOptions2`, and later calls reuse the stored
        /// reference.
        /// </summary>
        public global::System.Nullable<int> Priority
        {
            get => global::ABI.Microsoft.Management.Deployment.IEditPackageCatalogOptions2Methods.get_Priority(_objRef_global__Microsoft_Management_Deployment_IEditPackageCatalogOptions2);
            set => global::ABI.Microsoft.Management.Deployment.IEditPackageCatalogOptions2Methods.set_Priority(_objRef_global__Microsoft_Management_Deployment_IEditPackageCatalogOptions2, value);
        }

        /// <summary>
        /// Always false, so in `GetInterface` only the IInspectable check decides whether a request
        /// is left unhandled up front.
        /// </summary>
        private bool IsOverridableInterface(global::System.Guid iid)
        {
            return false;
        }

        /// <summary>
        /// Answers `QueryInterface` calls that arrive through the managed wrapper by forwarding
        /// them to the native object, except IInspectable.
        /// </summary>
        global::System.Runtime.InteropServices.CustomQueryInterfaceResult global::System.Runtime.InteropServices.ICustomQueryInterface.GetInterface(ref global::System.Guid iid, out nint ppv)
        {
            // Zeroed first so that every `NotHandled` return leaves no stale pointer in `ppv`.
            ppv = global::System.IntPtr.Zero;

            // IInspectable requests are left to the runtime's default handling instead of being
            // forwarded.
            if (IsOverridableInterface(iid) || global::WinRT.Interop.IID.IID_IInspectable == iid)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
            }

            // `TryAs` returns an HRESULT, so any non-negative value means success and `ppv` then
            // holds the native interface pointer.
            if (((global::WinRT.IWinRTObject)this).NativeObject.TryAs(iid, out ppv) >= 0)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.Handled;
            }

            // A failed native query falls through to `NotHandled`, with `ppv` still zero from the
            // first step.
            return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
        }

        /// <summary>
        /// Reports that this wrapper always sits over a native object that can be unwrapped.
        /// </summary>
        bool global::WinRT.IWinRTObject.HasUnwrappableNativeObject => true;

        /// <summary>
        /// Exposes `_inner` as the native object, which is why `ThisPtr`'s fallback branch reaches
        /// the same reference.
        /// </summary>
        global::WinRT.IObjectReference global::WinRT.IWinRTObject.NativeObject => _inner;
        /// <summary>
        /// Creates the interface cache on first demand; `CompareExchange` keeps exactly one
        /// dictionary even under concurrent first calls, and the field is re-read so every caller
        /// gets that one.
        /// </summary>
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> MakeQueryInterfaceCache()
        {
            global::System.Threading.Interlocked.CompareExchange(ref _queryInterfaceCache, new(), null);
            return _queryInterfaceCache;
        }
        /// <summary>
        /// Keyed by `RuntimeTypeHandle`, so each interface type maps to at most one cached object
        /// reference per wrapper.
        /// </summary>
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> global::WinRT.IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();
        /// <summary>
        /// Same lazy, race-tolerant creation as the interface cache, but the dictionary holds
        /// arbitrary per-type objects.
        /// </summary>
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> MakeAdditionalTypeData()
        {
            global::System.Threading.Interlocked.CompareExchange(ref _additionalTypeData, new(), null);
            return _additionalTypeData;
        }
        /// <summary>
        /// Returns the existing dictionary without locking when present, otherwise creates it.
        /// </summary>
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> global::WinRT.IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();
    }
}
namespace Microsoft.Management.Deployment
{
    [global::WinRT.WindowsRuntimeTypeAttribute("Microsoft.Management.Deployment")]
    [global::WinRT.WindowsRuntimeHelperTypeAttribute(typeof(global::ABI.Microsoft.Management.Deployment.EditPackageCatalogResult))]
    [global::ABI.Microsoft.Management.Deployment.EditPackageCatalogResultRcwFactory]
    [global::WinRT.ProjectedRuntimeClassAttribute(typeof(global::Microsoft.Management.Deployment.IEditPackageCatalogResult))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 1835008u)]
    public sealed partial class EditPackageCatalogResult : global::System.Runtime.InteropServices.ICustomQueryInterface, global::WinRT.IWinRTObject, global::System.Runtime.InteropServices.IDynamicInterfaceCastable, global::System.Runtime.InteropServices.Marshalling.IUnmanagedVirtualMethodTableProvider
    {
        /// <summary>
        /// Native pointer used by equality, hashing and `GetHashCode`; it follows the same
        /// `_inner`-first rule as the options wrapper.
        /// </summary>
        private global::System.IntPtr ThisPtr => (object)_inner != null ? _inner.ThisPtr : ((global::WinRT.IWinRTObject)this).NativeObject.ThisPtr;
        /// <summary>
        /// The status and error getters both use `_inner` directly, since it was queried for the
        /// result interface at construction.
        /// </summary>
        private global::WinRT.IObjectReference _objRef_global__Microsoft_Management_Deployment_IEditPackageCatalogResult => _inner;

        // Fast ABI cast path
        public static Microsoft.Management.Deployment.EditPackageCatalogResult FromAbi(global::System.IntPtr thisPtr) => (thisPtr == global::System.IntPtr.Zero) ? null : global::WinRT.MarshalInspectable<Microsoft.Management.Deployment.EditPackageCatalogResult>.FromAbi(thisPtr);
        /// <summary>
        /// The only constructor. This result type has no activation factory, so instances come only
        /// from existing references, such as through `FromAbi`.
        /// </summary>
        internal EditPackageCatalogResult(global::WinRT.IObjectReference objRef)
        {
            _inner = objRef.As(global::ABI.Microsoft.Management.Deployment.IEditPackageCatalogResultMethods.IID);
        }

        /// <summary>
        /// Pointer-based equality with nulls treated as `IntPtr.Zero`, so two wrappers over one
        /// native result compare equal.
        /// </summary>
        public static bool operator ==(EditPackageCatalogResult x, EditPackageCatalogResult y) => ((object)x != null ? x.ThisPtr : global::System.IntPtr.Zero) == ((object)y != null ? y.ThisPtr : global::System.IntPtr.Zero);
        /// <summary>
        /// Always the negation of `==`.
        /// </summary>
        public static bool operator !=(EditPackageCatalogResult x, EditPackageCatalogResult y) => !(x == y);
        public bool Equals(EditPackageCatalogResult other) => this == other;
        /// <summary>
        /// Returns false for null or non-matching types before comparing pointers.
        /// </summary>
        public override bool Equals(object obj) => obj is EditPackageCatalogResult that && this == that;
        /// <summary>
        /// Consistent with `==` because it hashes the same native pointer.
        /// </summary>
        public override int GetHashCode() => ThisPtr.GetHashCode();

        /// <summary>
        /// The native error code is surfaced as an `Exception` object, not a raw integer; each read
        /// goes back to the native object.
        /// </summary>
        public global::System.Exception ExtendedErrorCode => global::ABI.Microsoft.Management.Deployment.IEditPackageCatalogResultMethods.get_ExtendedErrorCode(_objRef_global__Microsoft_Management_Deployment_IEditPackageCatalogResult);
        /// <summary>
        /// Read-only; the value is fetched from the native result on every access.
        /// </summary>
        public global::Microsoft.Management.Deployment.EditPackageCatalogStatus Status => global::ABI.Microsoft.Management.Deployment.IEditPackageCatalogResultMethods.get_Status(_objRef_global__Microsoft_Management_Deployment_IEditPackageCatalogResult);

        /// <summary>
        /// Constant false, leaving IInspectable as the only interface excluded from forwarding.
        /// </summary>
        private bool IsOverridableInterface(global::System.Guid iid)
        {
            return false;
        }

        /// <summary>
        /// Forwards interface queries to the native result object with the same rules as the other
        /// wrappers.
        /// </summary>
        global::System.Runtime.InteropServices.CustomQueryInterfaceResult global::System.Runtime.InteropServices.ICustomQueryInterface.GetInterface(ref global::System.Guid iid, out nint ppv)
        {
            // Cleared so that unhandled paths return a zero pointer.
            ppv = global::System.IntPtr.Zero;

            // IInspectable stays with the runtime's default handling.
            if (IsOverridableInterface(iid) || global::WinRT.Interop.IID.IID_IInspectable == iid)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
            }

            // Success is any non-negative HRESULT from the native query.
            if (((global::WinRT.IWinRTObject)this).NativeObject.TryAs(iid, out ppv) >= 0)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.Handled;
            }

            // Unsupported interfaces are reported as `NotHandled`.
            return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
        }

        /// <summary>
        /// Always true for this wrapper.
        /// </summary>
        bool global::WinRT.IWinRTObject.HasUnwrappableNativeObject => true;

        /// <summary>
        /// `_inner` doubles as the native object for the `IWinRTObject` plumbing.
        /// </summary>
        global::WinRT.IObjectReference global::WinRT.IWinRTObject.NativeObject => _inner;
        /// <summary>
        /// Lazily publishes a single interface cache even if several threads ask at once.
        /// </summary>
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> MakeQueryInterfaceCache()
        {
            global::System.Threading.Interlocked.CompareExchange(ref _queryInterfaceCache, new(), null);
            return _queryInterfaceCache;
        }
        /// <summary>
        /// Reads without locking once the cache exists.
        /// </summary>
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> global::WinRT.IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();
        /// <summary>
        /// Lazily creates the per-type data dictionary using the same publish-once pattern.
        /// </summary>
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> MakeAdditionalTypeData()
        {
            global::System.Threading.Interlocked.CompareExchange(ref _additionalTypeData, new(), null);
            return _additionalTypeData;
        }
        /// <summary>
        /// Falls back to creation only while the field is still null.
        /// </summary>
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> global::WinRT.IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();
    }
}
namespace Microsoft.Management.Deployment
{
    [global::WinRT.WindowsRuntimeTypeAttribute("Microsoft.Management.Deployment")]
    [global::WinRT.WindowsRuntimeHelperTypeAttribute(typeof(global::ABI.Microsoft.Management.Deployment.FindPackagesOptions))]
    [global::ABI.Microsoft.Management.Deployment.FindPackagesOptionsRcwFactory]
    [global::WinRT.ProjectedRuntimeClassAttribute(typeof(global::Microsoft.Management.Deployment.IFindPackagesOptions))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 65536u)]
    public sealed partial class FindPackagesOptions : global::System.Runtime.InteropServices.ICustomQueryInterface, global::WinRT.IWinRTObject, global::System.Runtime.InteropServices.IDynamicInterfaceCastable, global::System.Runtime.InteropServices.Marshalling.IUnmanagedVirtualMethodTableProvider
    {
        /// <summary>
        /// Supplies the native pointer for identity checks and constructor registration.
        /// </summary>
        private global::System.IntPtr ThisPtr => (object)_inner != null ? _inner.ThisPtr : ((global::WinRT.IWinRTObject)this).NativeObject.ThisPtr;
        /// <summary>
        /// All three search-option properties use `_inner`, which already targets the primary
        /// interface.
        /// </summary>
        private global::WinRT.IObjectReference _objRef_global__Microsoft_Management_Deployment_IFindPackagesOptions => _inner;

        /// <summary>
        /// Static factory cache reused only within the context that created it; from any other
        /// context a new factory is fetched and replaces it.
        /// </summary>
        private static global::WinRT.IObjectReference _objRef_global__Microsoft_Management_Deployment_FindPackagesOptions
        {
            get
            {
                var objRef = ___objRef_global__Microsoft_Management_Deployment_FindPackagesOptions;
                if (objRef != null && objRef.IsInCurrentContext)
                    return objRef;
                return ___objRef_global__Microsoft_Management_Deployment_FindPackagesOptions = global::WinRT.ActivationFactory.Get("Microsoft.Management.Deployment.FindPackagesOptions");
            }
        }

        // Constructs an instance.
        public FindPackagesOptions()
        {
            // Activates a new native options object through the factory and receives the primary
            // interface in one call.
            _inner = global::ABI.WinRT.Interop.IActivationFactoryMethods.ActivateInstanceUnsafe(_objRef_global__Microsoft_Management_Deployment_FindPackagesOptions, global::ABI.Microsoft.Management.Deployment.IFindPackagesOptionsMethods.IID);
            // Needs `_inner` set first, since `ThisPtr` is read here.
            global::WinRT.ComWrappersSupport.RegisterObjectForInterface(this, ThisPtr);
            // Final setup step for the newly activated reference, run after registration.
            global::WinRT.ComWrappersHelper.Init(_inner, false);
        }

        // Fast ABI cast path
        public static Microsoft.Management.Deployment.FindPackagesOptions FromAbi(global::System.IntPtr thisPtr) => (thisPtr == global::System.IntPtr.Zero) ? null : global::WinRT.MarshalInspectable<Microsoft.Management.Deployment.FindPackagesOptions>.FromAbi(thisPtr);
        /// <summary>
        /// Wraps an existing native options object rather than creating one, re-querying for the
        /// primary interface.
        /// </summary>
        internal FindPackagesOptions(global::WinRT.IObjectReference objRef)
        {
            _inner = objRef.As(global::ABI.Microsoft.Management.Deployment.IFindPackagesOptionsMethods.IID);
        }

        /// <summary>
        /// Compares native pointers, with null counted as `IntPtr.Zero`; distinct wrappers of one
        /// native object are equal.
        /// </summary>
        public static bool operator ==(FindPackagesOptions x, FindPackagesOptions y) => ((object)x != null ? x.ThisPtr : global::System.IntPtr.Zero) == ((object)y != null ? y.ThisPtr : global::System.IntPtr.Zero);
        /// <summary>
        /// Negation of `==`, keeping the two operators consistent.
        /// </summary>
        public static bool operator !=(FindPackagesOptions x, FindPackagesOptions y) => !(x == y);
        public bool Equals(FindPackagesOptions other) => this == other;
        /// <summary>
        /// Non-matching types and null yield false before any pointer is read.
        /// </summary>
        public override bool Equals(object obj) => obj is FindPackagesOptions that && this == that;
        /// <summary>
        /// Matches `==` by hashing the native pointer.
        /// </summary>
        public override int GetHashCode() => ThisPtr.GetHashCode();

        /// <summary>
        /// Get-only: callers work with the list the native object returns instead of assigning a
        /// new one.
        /// </summary>
        public global::System.Collections.Generic.IList<Microsoft.Management.Deployment.PackageMatchFilter> Filters => global::ABI.Microsoft.Management.Deployment.IFindPackagesOptionsMethods.get_Filters(_objRef_global__Microsoft_Management_Deployment_IFindPackagesOptions);

        /// <summary>
        /// Unsigned, so negative limits cannot be expressed; both accessors forward to the native
        /// object without caching.
        /// </summary>
        public uint ResultLimit
        {
            get => global::ABI.Microsoft.Management.Deployment.IFindPackagesOptionsMethods.get_ResultLimit(_objRef_global__Microsoft_Management_Deployment_IFindPackagesOptions);
            set => global::ABI.Microsoft.Management.Deployment.IFindPackagesOptionsMethods.set_ResultLimit(_objRef_global__Microsoft_Management_Deployment_IFindPackagesOptions, value);
        }

        /// <summary>
        /// Like `Filters`, there is no setter, so the list itself is obtained from the native
        /// object on each read.
        /// </summary>
        public global::System.Collections.Generic.IList<Microsoft.Management.Deployment.PackageMatchFilter> Selectors
        {
            get => global::ABI.Microsoft.Management.Deployment.IFindPackagesOptionsMethods.get_Selectors(_objRef_global__Microsoft_Management_Deployment_IFindPackagesOptions);
        }

        /// <summary>
        /// Always false, so nothing beyond IInspectable is excluded from forwarding.
        /// </summary>
        private bool IsOverridableInterface(global::System.Guid iid)
        {
            return false;
        }

        /// <summary>
        /// Forwards `QueryInterface` requests to the native search options with the same
        /// IInspectable exception.
        /// </summary>
        global::System.Runtime.InteropServices.CustomQueryInterfaceResult global::System.Runtime.InteropServices.ICustomQueryInterface.GetInterface(ref global::System.Guid iid, out nint ppv)
        {
            // Ensures unhandled returns carry a zero pointer.
            ppv = global::System.IntPtr.Zero;

            if (IsOverridableInterface(iid) || global::WinRT.Interop.IID.IID_IInspectable == iid)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
            }

            // Non-negative HRESULT means the native object supplied the interface in `ppv`.
            if (((global::WinRT.IWinRTObject)this).NativeObject.TryAs(iid, out ppv) >= 0)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.Handled;
            }

            return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
        }

        /// <summary>
        /// Always true here.
        /// </summary>
        bool global::WinRT.IWinRTObject.HasUnwrappableNativeObject => true;

        global::WinRT.IObjectReference global::WinRT.IWinRTObject.NativeObject => _inner;
        /// <summary>
        /// Creates the interface cache once, tolerating concurrent first access via
        /// `CompareExchange`.
        /// </summary>
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> MakeQueryInterfaceCache()
        {
            global::System.Threading.Interlocked.CompareExchange(ref _queryInterfaceCache, new(), null);
            return _queryInterfaceCache;
        }
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> global::WinRT.IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();
        /// <summary>
        /// Creates the additional-data dictionary once by the same pattern.
        /// </summary>
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> MakeAdditionalTypeData()
        {
            global::System.Threading.Interlocked.CompareExchange(ref _additionalTypeData, new(), null);
            return _additionalTypeData;
        }
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> global::WinRT.IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();
    }
}
namespace Microsoft.Management.Deployment
{
    [global::WinRT.WindowsRuntimeTypeAttribute("Microsoft.Management.Deployment")]
    [global::WinRT.WindowsRuntimeHelperTypeAttribute(typeof(global::ABI.Microsoft.Management.Deployment.FindPackagesResult))]
    [global::ABI.Microsoft.Management.Deployment.FindPackagesResultRcwFactory]
    [global::WinRT.ProjectedRuntimeClassAttribute(typeof(global::Microsoft.Management.Deployment.IFindPackagesResult))]
    [global::Windows.Foundation.Metadata.ContractVersion(typeof(global::Microsoft.Management.Deployment.WindowsPackageManagerContract), 65536u)]
    public sealed partial class FindPackagesResult : global::System.Runtime.InteropServices.ICustomQueryInterface, global::WinRT.IWinRTObject, global::System.Runtime.InteropServices.IDynamicInterfaceCastable, global::System.Runtime.InteropServices.Marshalling.IUnmanagedVirtualMethodTableProvider
    {
        /// <summary>
        /// Native pointer for identity and hashing; this type has no public constructor that
        /// registers it.
        /// </summary>
        private global::System.IntPtr ThisPtr => (object)_inner != null ? _inner.ThisPtr : ((global::WinRT.IWinRTObject)this).NativeObject.ThisPtr;
        /// <summary>
        /// `Matches`, `Status` and `WasLimitExceeded` read through `_inner`; only
        /// `ExtendedErrorCode` needs the second interface.
        /// </summary>
        private global::WinRT.IObjectReference _objRef_global__Microsoft_Management_Deployment_IFindPackagesResult => _inner;

        /// <summary>
        /// Queries the native result for its second interface on first demand and publishes it only
        /// if no other thread already did.
        /// </summary>
        private global::WinRT.IObjectReference Make___objRef_global__Microsoft_Management_Deployment_IFindPackagesResult2()
        {
            global::System.Threading.Interlocked.CompareExchange(ref ___objRef_global__Microsoft_Management_Deployment_IFindPackagesResult2, ((global::WinRT.IWinRTObject)this).NativeObject.As<global::WinRT.Interop.IUnknownVftbl>(global::ABI.Microsoft.Management.Deployment.IFindPackagesResult2Methods.IID), null);
            return ___objRef_global__Microsoft_Management_Deployment_IFindPackagesResult2;
        }
        /// <summary>
        /// Cached second-interface reference; it is created only when `ExtendedErrorCode` is first
        /// read.
        /// </summary>
        private global::WinRT.IObjectReference _objRef_global__Microsoft_Management_Deployment_IFindPackagesResult2 => ___objRef_global__Microsoft_Management_Deployment_IFindPackagesResult2 ?? Make___objRef_global__Microsoft_Management_Deployment_IFindPackagesResult2();

        // Fast ABI cast path
        public static Microsoft.Management.Deployment.FindPackagesResult FromAbi(global::System.IntPtr thisPtr) => (thisPtr == global::System.IntPtr.Zero) ? null : global::WinRT.MarshalInspectable<Microsoft.Management.Deployment.FindPackagesResult>.FromAbi(thisPtr);
        /// <summary>
        /// Wraps an existing native search result, re-querying for the primary interface; there is
        /// no activation path for this type.
        /// </summary>
        internal FindPackagesResult(global::WinRT.IObjectReference objRef)
        {
            _inner = objRef.As(global::ABI.Microsoft.Management.Deployment.IFindPackagesResultMethods.IID);
        }

        /// <summary>
        /// Pointer comparison with null as `IntPtr.Zero`, so two wrappers of one native result are
        /// equal.
        /// </summary>
        public static bool operator ==(FindPackagesResult x, FindPackagesResult y) => ((object)x != null ? x.ThisPtr : global::System.IntPtr.Zero) == ((object)y != null ? y.ThisPtr : global::System.IntPtr.Zero);
        public static bool operator !=(FindPackagesResult x, FindPackagesResult y) => !(x == y);
        public bool Equals(FindPackagesResult other) => this == other;
        /// <summary>
        /// False for null or other types.
        /// </summary>
        public override bool Equals(object obj) => obj is FindPackagesResult that && this == that;
        /// <summary>
        /// Hash of the same pointer `==` uses.
        /// </summary>
        public override int GetHashCode() => ThisPtr.GetHashCode();

        /// <summary>
        /// Read-only list returned from the native object on each access.
        /// </summary>
        public global::System.Collections.Generic.IReadOnlyList<global::Microsoft.Management.Deployment.MatchResult> Matches => global::ABI.Microsoft.Management.Deployment.IFindPackagesResultMethods.get_Matches(_objRef_global__Microsoft_Management_Deployment_IFindPackagesResult);
        public global::Microsoft.Management.Deployment.FindPackagesResultStatus Status => global::ABI.Microsoft.Management.Deployment.IFindPackagesResultMethods.get_Status(_objRef_global__Microsoft_Management_Deployment_IFindPackagesResult);
        /// <summary>
        /// Fetched from the native object on each read; it relates to the `ResultLimit` set on the
        /// search options.
        /// </summary>
        public bool WasLimitExceeded => global::ABI.Microsoft.Management.Deployment.IFindPackagesResultMethods.get_WasLimitExceeded(_objRef_global__Microsoft_Management_Deployment_IFindPackagesResult);
        /// <summary>
        /// Goes through the lazily queried second interface, so the first read triggers that query;
        /// the error is surfaced as an `Exception`.
        /// </summary>
        public global::System.Exception ExtendedErrorCode => global::ABI.Microsoft.Management.Deployment.IFindPackagesResult2Methods.get_ExtendedErrorCode(_objRef_global__Microsoft_Management_Deployment_IFindPackagesResult2);

        /// <summary>
        /// Constant false, so IInspectable is the only excluded interface.
        /// </summary>
        private bool IsOverridableInterface(global::System.Guid iid)
        {
            return false;
        }

        /// <summary>
        /// Same forwarding behaviour as the other wrappers: IInspectable is left alone, everything
        /// else is tried on the native object.
        /// </summary>
        global::System.Runtime.InteropServices.CustomQueryInterfaceResult global::System.Runtime.InteropServices.ICustomQueryInterface.GetInterface(ref global::System.Guid iid, out nint ppv)
        {
            ppv = global::System.IntPtr.Zero;

            if (IsOverridableInterface(iid) || global::WinRT.Interop.IID.IID_IInspectable == iid)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
            }

            // A non-negative HRESULT counts as handled.
            if (((global::WinRT.IWinRTObject)this).NativeObject.TryAs(iid, out ppv) >= 0)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.Handled;
            }

            return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
        }

        /// <summary>
        /// Always reports an unwrappable native object.
        /// </summary>
        bool global::WinRT.IWinRTObject.HasUnwrappableNativeObject => true;

        global::WinRT.IObjectReference global::WinRT.IWinRTObject.NativeObject => _inner;
        /// <summary>
        /// Publish-once creation of the interface cache under concurrent first access.
        /// </summary>
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> MakeQueryInterfaceCache()
        {
            global::System.Threading.Interlocked.CompareExchange(ref _queryInterfaceCache, new(), null);
            return _queryInterfaceCache;
        }
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> global::WinRT.IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();
        /// <summary>
        /// Publish-once creation of the per-type data dictionary.
        /// </summary>
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> MakeAdditionalTypeData()
        {
            global::System.Threading.Interlocked.CompareExchange(ref _additionalTypeData, new(), null);
            return _additionalTypeData;
        }
        /// <summary>
        /// Returns the existing dictionary, or creates it on first use.
        /// </summary>
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> global::WinRT.IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();
    }
}
