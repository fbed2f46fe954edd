/*
 * Gives typed access to native memory that is reached through small wrapper structs. Most methods
 * read a wrapper's first eight bytes as a base address and then return it, step into it by a fixed
 * element stride, or release it. Each Free method that takes a wrapper passes a nonzero base to
 * CommitMemoryRegion with Arena origin and then zeroes the slot, so calling it again does nothing.
 * The Release and Destroy wrappers forward to those Free methods or to other release routines. The
 * Reserve methods grow a capacity through GrowCapacity before resizing, and the Construct...Copy
 * methods copy into existing storage with a guarded failure path. A few managed helpers map native
 * type names to CLR types and set ranges, positions and modes on HHBaseObject instances.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using PopcornFX;
using PopcornFX.Mem;
using PopcornFX.HBO;
using HHTools;
using HHTools.BaseObjects.Actions;

partial class Module1
{
	internal static uint GetZero() {
		return 0;
	}

	/// <summary>
	/// Returns a unchanged and ignores the second argument, so any value may be passed for it.
	/// </summary>
	internal static unsafe TAllocHelper* PassThroughAllocHelper(TAllocHelper* a, uint dummy) {
		return a;
	}

	/// <summary>
	/// Widens to double, takes the magnitude and narrows back. Every float is exactly representable
	/// as a double, so the result is the float's magnitude, and NaN stays NaN; AbsFloat below does
	/// the same.
	/// </summary>
	internal static float fabsf(float _X) {
		return (float)Math.Abs((double)_X);
	}

	internal static float AbsFloat(float x) {
		return (float)Math.Abs((double)x);
	}

	/// <summary>
	/// Reinterprets the handle's storage as floats without reading it, so the caller must know that
	/// its leading bytes hold a float.
	/// </summary>
	internal static unsafe float* AsFloatPointer(NativeHandle* a) {
		return (float*)a;
	}

	/// <summary>
	/// Treats the NativeFileRef storage as an Echo and releases it through ReleaseEcho.
	/// </summary>
	internal static unsafe void ReleaseFileRef(NativeFileRef* a) {
		ReleaseEcho((Echo*)a);
	}

	/// <summary>
	/// Dereferences the first eight bytes as a pointer, so a zeroed slot yields a null CFilePack.
	/// </summary>
	internal static unsafe CFilePack* GetFilePack(Echo* a) {
		return (CFilePack*)*(long*)a;
	}

	internal static unsafe CFilePack* GetPackOfPath(CFilePackPath* a) {
		return (CFilePack*)*(long*)a;
	}

	/// <summary>
	/// Reads the byte pointer stored at s and builds a managed string from the null-terminated data
	/// it points to.
	/// </summary>
	internal static unsafe string ToManagedString(sbyte** s) {
		return new string(*s);
	}

	internal static unsafe NativeHandle* AsNativeHandle(NativeHandleRef* a) {
		return (NativeHandle*)a;
	}

	internal static unsafe void ReleaseHandleRef(NativeHandleRef* a) {
	}

	internal static unsafe NativeHandle* IdentityHandle(NativeHandle* a) {
		return a;
	}

	/// <summary>
	/// Reads the first four bytes as int and casts them to uint bit for bit. A value stored by
	/// SetInvalidId(uint.MaxValue) is held as -1 and reads back as uint.MaxValue.
	/// </summary>
	internal static unsafe uint GetChunkId(ChunkItem* a) {
		return (uint)(*(int*)a);
	}

	/// <summary>
	/// Ignores the specializer and passes the pointer to CommitMemoryRegion with Heap origin, the
	/// same call FreeMemory makes.
	/// </summary>
	internal static unsafe void delete(void* @object, CMemSpecializer* specializer) {
		CommitMemoryRegion(@object, EOrigin.Heap);
	}

	/// <summary>
	/// Returns a fixed pointer value. ConstructBakeTargetCopy and ConstructLinkCopy build the same
	/// value locally instead of calling this method.
	/// </summary>
	internal static unsafe CMemSpecializer* GetDefaultSpecializer() {
		return (CMemSpecializer*)4294967295L;
	}

	/// <summary>
	/// Reads eight bytes and keeps only the low 32 bits, so 0x1_0000_0005 becomes 5.
	/// </summary>
	internal static unsafe uint TruncateToUInt(ulong* value) {
		return (uint)(*(long*)value);
	}

	/// <summary>
	/// Ignores the specializer and casts size to uint before calling ReserveMemoryRegion, so a size
	/// of 0x1_0000_0010 requests 16 bytes.
	/// </summary>
	internal static unsafe void* AllocateSpecialized(ulong size, CMemSpecializer* specializer) {
		return ReserveMemoryRegion((uint)size, 0u, EOrigin.Heap);
	}

	internal static unsafe void DestroyRefCounted(CRefCountedObject* a) {
	}

	internal static unsafe CNonCopyable* InitNonCopyable(CNonCopyable* a) {
		return a;
	}

	internal static unsafe void DestroyNonCopyable(CNonCopyable* a) {
	}

	internal static unsafe void DestroyRefCountedBase(CRefCountedObjectBase* a) {
	}

	/// <summary>
	/// Zeroes the eight-byte slot that the getters read as a pointer, so a freshly initialised
	/// CString yields a null base.
	/// </summary>
	internal static unsafe CString* InitString(CString* a) {
		*(long*)a = 0;
		return a;
	}

	internal static unsafe CStringContainer* GetStringContainer(Ledge* a) {
		return (CStringContainer*)*(long*)a;
	}

	internal static unsafe Ledge* InitLedge(Ledge* a) {
		*(long*)a = 0;
		return a;
	}

	internal static unsafe StringContainerRef* InitStringContainerRef(StringContainerRef* a) {
		*(long*)a = 0;
		return a;
	}

	/// <summary>
	/// Exchanges the two stored pointers, not the containers they point to.
	/// </summary>
	internal static unsafe void SwapContainers(CStringContainer** a, CStringContainer** b) {
		CStringContainer* temp = *a;
		*a = *b;
		*b = temp;
	}

	/// <summary>
	/// Exchanges only the first eight bytes of each Ledge; any later bytes stay where they are.
	/// </summary>
	internal static unsafe void SwapLedges(Ledge* a, Ledge* other) {
		long temp = *(long*)a;
		*(long*)a = *(long*)other;
		*(long*)other = temp;
	}

	/// <summary>
	/// Reads the container pointer held in assign and hands it to AssignLedge with a viewed as a
	/// Ledge. It returns a so that calls can be chained.
	/// </summary>
	internal static unsafe StringContainerRef* AssignStringContainerRef(StringContainerRef* a, StringContainerRef* assign) {
		AssignLedge((Ledge*)a, (CStringContainer*)*(long*)assign);
		return a;
	}

	/// <summary>
	/// Releases through the Ledge path, which relies on StringContainerRef sharing the Ledge
	/// layout, as the assignment above also assumes.
	/// </summary>
	internal static unsafe void DestroyStringContainerRef(StringContainerRef* a) {
		ReleaseLedge((Ledge*)a);
	}

	/// <summary>
	/// Stores the uint bit for bit in the first four bytes; GetChunkId reverses this.
	/// </summary>
	internal static unsafe ChunkItem* SetInvalidId(ChunkItem* a, uint guid) {
		*(int*)a = (int)guid;
		return a;
	}

	internal static uint GetMaxUInt() {
		return uint.MaxValue;
	}

	/// <summary>
	/// Has an empty body. The Construct...Copy methods call it only on their failure path.
	/// </summary>
	internal static unsafe void delete(void* memory, CMemSpecializer* specializer, void* place) {
	}

	internal static unsafe CString* GetHandle58Data(NativeHandle58* a) {
		return (CString*)*(long*)a;
	}

	internal static unsafe void DestroyNativeArray(NativeArray* a) {
	}

	/// <summary>
	/// Reads the block's base pointer and passes it to DestroyStringRange together with start and
	/// end, unchanged.
	/// </summary>
	internal static unsafe void DestroyBlockRange(NativeBlock049* a, uint start, uint end) {
		DestroyStringRange((CString*)*(long*)a, start, end);
	}

	/// <summary>
	/// Releases the base only when it is nonzero, then zeroes the slot. A second call therefore
	/// sees zero and does nothing.
	/// </summary>
	internal static unsafe void FreeHandle58(NativeHandle58* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe CString* GetBlockStrings(NativeBlock049* a) {
		return (CString*)*(long*)a;
	}

	internal static unsafe CString* GetHandle58Strings(NativeHandle58* a) {
		return (CString*)*(long*)a;
	}

	internal static unsafe CString* GetArrayStrings(NativeArray* a) {
		return (CString*)*(long*)a;
	}

	/// <summary>
	/// Uses an 8-byte stride, so index 3 addresses base+24. The index is widened to long before the
	/// multiply, so the product cannot wrap at 32 bits, and no bounds check is made.
	/// </summary>
	internal static unsafe CString* GetArrayStringAt(NativeArray* a, uint index) {
		return (CString*)(*(long*)a + index * 8L);
	}

	internal static unsafe void DestroyString(CString* @object) {
		DisposeString(@object);
	}

	/// <summary>
	/// Disposes the contents first and frees the storage only when bit 0 of flags is set: flags 1
	/// or 3 free it, flags 0 or 2 do not. It returns a in both cases, so after a freeing call the
	/// result must not be dereferenced.
	/// </summary>
	internal static unsafe void* DeleteStringScalar(CString* a, uint flags) {
		DisposeString(a);
		if ((flags & 1) != 0) {
			delete((void*)a);
		}
		return (void*)a;
	}

	internal static unsafe CResourceManager* GetResourceManager() {
		return resourceManagerInstance;
	}

	/// <summary>
	/// ORs newFlags into the first int, so bits that are already set stay set and none are cleared.
	/// </summary>
	internal static unsafe void AddCookeryFlags(CCookery* a, uint newFlags) {
		*(int*)a = *(int*)a | (int)newFlags;
	}

	/// <summary>
	/// Adds the index as a byte offset with no scaling, so index 5 gives base+5.
	/// </summary>
	internal static unsafe sbyte* GetByteAt(NativeByteView* a, uint index) {
		return (sbyte*)(*(long*)a + index);
	}

	internal static unsafe CString* GetBlockFirstString(NativeBlock049* a) {
		return (CString*)*(long*)a;
	}

	internal static unsafe CString* GetBlockStringAt(NativeBlock049* a, uint pos) {
		return (CString*)(*(long*)a + pos * 8L);
	}

	internal static unsafe void ReleaseAmhHandle(AmhHandle* a) {
		ReleaseThistle((Thistle*)a);
	}

	internal static void NoOp1() {
	}

	internal static void NoOp2() {
	}

	internal static void NoOp3() {
	}

	internal static unsafe CBaseObjectFile* GetBaseObjectFile(Umber* a) {
		return (CBaseObjectFile*)*(long*)a;
	}

	internal static unsafe SBakeTarget* GetBakeTargets(NativeHandle81* a) {
		return (SBakeTarget*)*(long*)a;
	}

	/// <summary>
	/// Asks GrowCapacity for headroom above wishedSize and resizes to that capacity. If the growth
	/// sum wraps past uint.MaxValue, the capacity comes out smaller than wishedSize and false is
	/// returned without resizing. For example, 3,000,000,000 grows to 4,500,000,008, which wraps to
	/// 205,032,712, so the call returns false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ReserveBakeTargets(NativeHandle81* a, uint wishedSize) {
		uint capacity = GrowCapacity(wishedSize);
		if (capacity >= wishedSize)
			return ResizeBakeTargets(a, capacity);
		return false;
	}

	internal static unsafe SBakeTarget* ConstructBakeTargetCopy(SBakeTarget* @object, SBakeTarget* copy) {
		SBakeTarget* result;
		CMemSpecializer* specializer = (CMemSpecializer*)4294967295L;
		SBakeTarget* memory = @object;
		bool constructed = false;
		try {
			result = @object != null ? CopyBakeTarget(@object, copy) : null;
			constructed = true;
		} finally {
			if (!constructed) {
				delete((void*)memory, specializer, (void*)@object);
			}
		}
		return result;
	}

	/// <summary>
	/// Returns 8 for 0. Otherwise it computes old + old/2 + 8 in 64 bits and truncates to uint, so
	/// 10 gives 23 and 100 gives 158.
	/// </summary>
	internal static uint GrowCapacity(uint oldSize) {
		if (oldSize == 0) {
			return 8;
		}
		return (uint)(oldSize + ((ulong)oldSize >> 1) + 8ul);
	}

	internal static unsafe void FreeMemory(void* ptr) {
		CommitMemoryRegion(ptr, EOrigin.Heap);
	}

	/// <summary>
	/// Negates AreStringsEqual.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool StringNotEquals(CString* a, CString* other) {
		return !AreStringsEqual(a, other);
	}

	internal static unsafe void DestroyByteView(NativeByteView* a) {
	}

	internal static unsafe void DestroyDpHandle(DpHandle* a) {
		DestroyBlock049((NativeBlock049*)a);
	}

	/// <summary>
	/// Reads the first int as the enum without a range check, so any stored integer comes back as
	/// an enum value, whether named or not.
	/// </summary>
	internal static unsafe CBaseObjectEditorInfos.EMinificationMode GetMinificationMode(CBaseObjectEditorInfos* a) {
		return (CBaseObjectEditorInfos.EMinificationMode)(*(int*)a);
	}

	internal static unsafe void SetMinificationMode(CBaseObjectEditorInfos* a, CBaseObjectEditorInfos.EMinificationMode mode) {
		*(int*)a = (int)mode;
	}

	internal static unsafe void DestroyBlock010(NativeBlock010* a) {
		FreeHandle15((NativeHandle15*)a);
	}

	/// <summary>
	/// Matches six native spellings exactly and case-sensitively. Any other text, such as
	/// "unsigned", a pointer type or null, falls through to IntPtr.
	/// </summary>
	internal static Type GetManagedType(string nativeType) {
		if (nativeType == "void") {
			return typeof(void);
		}
		if (nativeType == "bool") {
			return typeof(bool);
		}
		if (nativeType == "float") {
			return typeof(float);
		}
		if (nativeType == "double") {
			return typeof(double);
		}
		if (nativeType == "int") {
			return typeof(int);
		}
		if (nativeType == "unsigned int") {
			return typeof(uint);
		}
		return typeof(IntPtr);
	}

	/// <summary>
	/// Registers the action with both positions before the object moves and notifies. This method
	/// never reads the current position, so callers must pass the position held before the move as
	/// oldPosition.
	/// </summary>
	internal static void RegisterPositionChange(HHBaseObject o, Point oldPosition, Point newPosition) {
		ActionSetBaseObjectPosition.Register(o, oldPosition, newPosition);
		o.UpdatePositionAndNotify(newPosition);
	}

	internal static void ApplyMinificationMode(HHBaseObject o, HHBaseObject.EMinificationMode value) {
		o.UpdateMinificationModeFromSource(value);
	}

	internal static unsafe CBaseObject* GetBaseObject(Sage* a) {
		return (CBaseObject*)*(long*)a;
	}

	/// <summary>
	/// Uses a 16-byte stride per AnlItem.
	/// </summary>
	internal static unsafe AnlItem* GetAnlItemAt(NativeBlock099* a, uint pos) {
		return (AnlItem*)(*(long*)a + pos * 16L);
	}

	internal static unsafe void ReleaseObjectFileRef(ObjectFileRef* a) {
		ReleaseUmber((Umber*)a);
	}

	internal static unsafe sbyte** GetHandle15StringAt(NativeHandle15* a, uint pos) {
		return (sbyte**)(*(long*)a + pos * 8L);
	}

	internal static unsafe SFunctionDefinition* GetFunctionDefinitionAt(NativeHandle12* a, uint pos) {
		// Uses a 40-byte stride, so pos 2 addresses base+80.
		return (SFunctionDefinition*)(*(long*)a + pos * 40L);
	}

	internal static unsafe SInheritanceDefinition* GetInheritanceDefinitionAt(NativeBlock061* a, uint pos) {
		// Uses a 24-byte stride for each inheritance definition.
		return (SInheritanceDefinition*)(*(long*)a + pos * 24L);
	}

	internal static unsafe CHandler** GetHandlerAt(NativeBlock057* a, uint pos) {
		return (CHandler**)(*(long*)a + pos * 8L);
	}

	/// <summary>
	/// Reinterprets with no offset, so the AtlasSource is read from the start of the AnlItem.
	/// </summary>
	internal static unsafe AtlasSource* AsAtlasSource(AnlItem* a) {
		return (AtlasSource*)a;
	}

	internal static unsafe AnlItem* GetAnlItems(NativeHandle105* a) {
		return (AnlItem*)*(long*)a;
	}

	internal static unsafe sbyte** GetTundraStrings(Tundra* a) {
		return (sbyte**)*(long*)a;
	}

	internal static unsafe SFunctionDefinition* GetFunctionDefinitions(Quarry* a) {
		return (SFunctionDefinition*)*(long*)a;
	}

	internal static unsafe SInheritanceDefinition* GetInheritanceDefinitions(NativeHandle70* a) {
		return (SInheritanceDefinition*)*(long*)a;
	}

	internal static unsafe CHandler** GetHandlers(NativeHandle66* a) {
		return (CHandler**)*(long*)a;
	}

	internal static unsafe WnHandle* IdentityWnHandle(WnHandle* a) {
		return a;
	}

	/// <summary>
	/// Follows the same release pattern as FreeHandle58: it releases a nonzero base with Arena
	/// origin and then clears the slot.
	/// </summary>
	internal static unsafe void FreeTundra(Tundra* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeHandle15(NativeHandle15* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static void NoOp4() {
	}

	internal static void NoOp5() {
	}

	internal static void NoOp6() {
	}

	internal static unsafe sbyte** GetTundraData(Tundra* a) {
		return (sbyte**)*(long*)a;
	}

	internal static unsafe void DestroyDelta(Delta* a) {
	}

	/// <summary>
	/// Has an empty body, so calling it leaves the entries and their storage unchanged.
	/// </summary>
	internal static unsafe void DestroyHandle15Range(NativeHandle15* a, uint start, uint end) {
	}

	internal static unsafe sbyte** GetHandle15Strings(NativeHandle15* a) {
		return (sbyte**)*(long*)a;
	}

	internal static unsafe sbyte** GetDeltaStrings(Delta* a) {
		return (sbyte**)*(long*)a;
	}

	internal static unsafe void DestroyTextRange(sbyte** data, uint start, uint end) {
	}

	internal static unsafe sbyte** GetDeltaStringAt(Delta* a, uint index) {
		return (sbyte**)(*(long*)a + index * 8L);
	}

	internal static unsafe int* AsIntPointer(WnHandle* a) {
		return (int*)a;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CStringEqualsText(CString* a, sbyte* other) {
		return IsStringEqualToText(a, other);
	}

	internal static unsafe void DestroyGlacier(Glacier* a) {
		DestroyBlock058((NativeBlock058*)a);
	}

	internal static unsafe CString* GetBlockEntryAt(NativeBlock049* a, uint pos) {
		return (CString*)(*(long*)a + pos * 8L);
	}

	internal static unsafe void DestroyMeadow(Meadow* a) {
	}

	internal static unsafe void DestroyCanyon(Canyon* a) {
	}

	/// <summary>
	/// Uses a 4-byte stride over uint values.
	/// </summary>
	internal static unsafe uint* GetCsArrayValueAt(CsArray* a, uint index) {
		return (uint*)(*(long*)a + index * 4L);
	}

	/// <summary>
	/// Uses a 24-byte stride per CLink and computes exactly what GetLinkAtPos below computes.
	/// </summary>
	internal static unsafe CLink* GetLinkAt(NativeBlock058* a, uint pos) {
		return (CLink*)(*(long*)a + pos * 24L);
	}

	internal static unsafe CLink* GetLinkAtPos(NativeBlock058* a, uint pos) {
		return (CLink*)(*(long*)a + pos * 24L);
	}

	/// <summary>
	/// Zeroes only the first four bytes, unlike InitString and InitLedge, which clear eight.
	/// </summary>
	internal static unsafe Aspen* InitAspen(Aspen* a) {
		*(int*)a = 0;
		return a;
	}

	internal static unsafe Birch* InitBirch(Birch* a) {
		*(int*)a = 0;
		return a;
	}

	internal static unsafe Cedar* InitCedar(Cedar* a) {
		*(int*)a = 0;
		return a;
	}

	internal static unsafe CLink* GetLinks(NativeHandle67* a) {
		return (CLink*)*(long*)a;
	}

	internal static unsafe CLink* GetLinksData(NativeHandle67* a) {
		return (CLink*)*(long*)a;
	}

	internal static unsafe Prairie* GetPrairieAt(NativeBlock100* a, uint pos) {
		return (Prairie*)(*(long*)a + pos * 16L);
	}

	internal static unsafe Prairie* GetPrairies(NativeHandle106* a) {
		return (Prairie*)*(long*)a;
	}

	internal static unsafe Summit* IdentitySummit(Summit* a) {
		return a;
	}

	internal static unsafe void FreeHandle67(NativeHandle67* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	/// <summary>
	/// Replaces MinMax with a new range object. The bounds are stored in the order given, with no
	/// check that min is not above max.
	/// </summary>
	internal static void SetFloatRange(HHBaseObjectField f, float min, float max) {
		f.MinMax = new HHMinMax<float>(min, max);
	}

	internal static void SetIntRange(HHBaseObjectField f, int min, int max) {
		f.MinMax = new HHMinMax<int>(min, max);
	}

	internal static void NoOp7() {
	}

	internal static void NoOp8() {
	}

	/// <summary>
	/// Treats the block as a NativeHandle13 and frees it, which also zeroes the stored base
	/// afterwards.
	/// </summary>
	internal static unsafe void ReleaseBlock009(NativeBlock009* a) {
		FreeHandle13((NativeHandle13*)a);
	}

	internal static unsafe void ReleaseBlock013(NativeBlock013* a) {
		FreeHandle18((NativeHandle18*)a);
	}

	internal static unsafe void ReleaseBlock015(NativeBlock015* a) {
		FreeHandle22((NativeHandle22*)a);
	}

	internal static unsafe void ReleaseBlock011(NativeBlock011* a) {
		FreeHandle16((NativeHandle16*)a);
	}

	internal static unsafe void ReleaseOrchard(Orchard* a) {
		FreeBlock127((NativeBlock127*)a);
	}

	internal static unsafe void ReleaseEstuary(Estuary* a) {
		FreeBlock129((NativeBlock129*)a);
	}

	internal static unsafe void ReleaseSavanna(Savanna* a) {
		FreeBlock131((NativeBlock131*)a);
	}

	internal static unsafe void ReleaseBlock002(NativeBlock002* a) {
		FreeBlock133((NativeBlock133*)a);
	}

	internal static unsafe void ReleaseBlock003(NativeBlock003* a) {
		FreeHandle01((NativeHandle01*)a);
	}

	internal static unsafe void ReleaseBlock004(NativeBlock004* a) {
		FreeHandle03((NativeHandle03*)a);
	}

	internal static unsafe void ReleaseBlock005(NativeBlock005* a) {
		FreeHandle05((NativeHandle05*)a);
	}

	internal static unsafe void ReleaseBlock006(NativeBlock006* a) {
		FreeHandle07((NativeHandle07*)a);
	}

	/// <summary>
	/// Forwards to FreeNativeBlockAndClear, whereas its neighbours use a FreeHandle method.
	/// </summary>
	internal static unsafe void ReleaseBlock007(NativeBlock007* a) {
		FreeNativeBlockAndClear((NativeHandle09*)a);
	}

	/// <summary>
	/// Reads the CBaseObject pointer held in assign and passes it to AssignSage with a viewed as a
	/// Sage, then returns a.
	/// </summary>
	internal static unsafe AtlasSource* AssignAtlasSource(AtlasSource* a, AtlasSource* assign) {
		AssignSage((Sage*)a, (CBaseObject*)*(long*)assign);
		return a;
	}

	internal static unsafe float* GetFloatAt(NativeHandle16* a, uint pos) {
		return (float*)(*(long*)a + pos * 4L);
	}

	internal static unsafe uint* GetUIntAt(NativeHandle22* a, uint pos) {
		return (uint*)(*(long*)a + pos * 4L);
	}

	/// <summary>
	/// Returns the Prairie's own address, so its first field is read as a string pointer; the
	/// Marsh, Cove and Grove variants below work the same way.
	/// </summary>
	internal static unsafe sbyte** GetPrairieNames(Prairie* a) {
		return (sbyte**)a;
	}

	internal static unsafe Grove* GetGroveAt(NativeBlock101* a, uint pos) {
		return (Grove*)(*(long*)a + pos * 16L);
	}

	internal static unsafe Marsh* GetMarshAt(NativeBlock102* a, uint pos) {
		return (Marsh*)(*(long*)a + pos * 16L);
	}

	internal static unsafe Cove* GetCoveAt(NativeBlock103* a, uint pos) {
		return (Cove*)(*(long*)a + pos * 16L);
	}

	internal static unsafe sbyte** GetMarshNames(Marsh* a) {
		return (sbyte**)a;
	}

	internal static unsafe sbyte** GetCoveNames(Cove* a) {
		return (sbyte**)a;
	}

	internal static unsafe sbyte** GetGroveNames(Grove* a) {
		return (sbyte**)a;
	}

	/// <summary>
	/// Uses a one-byte stride, so pos is added directly to the base.
	/// </summary>
	internal static unsafe bool* GetBoolAt(NativeHandle13* a, uint pos) {
		return (bool*)(*(long*)a + pos);
	}

	internal static unsafe int* GetIntAt(NativeHandle18* a, uint pos) {
		return (int*)(*(long*)a + pos * 4L);
	}

	internal static unsafe NativeHandle* GetNativeHandleAt(NativeBlock127* a, uint pos) {
		return (NativeHandle*)(*(long*)a + pos * 8L);
	}

	internal static unsafe Plateau* GetPlateauAt(NativeBlock129* a, uint pos) {
		// Uses a 12-byte stride, so pos 4 addresses base+48.
		return (Plateau*)(*(long*)a + pos * 12L);
	}

	internal static unsafe Reef* GetReefAt(NativeBlock131* a, uint pos) {
		return (Reef*)(*(long*)a + pos * 16L);
	}

	internal static unsafe WnHandle* GetWnHandleAt(NativeBlock133* a, uint pos) {
		return (WnHandle*)(*(long*)a + pos * 8L);
	}

	internal static unsafe IntSource* GetIntSourceAt(NativeHandle01* a, uint pos) {
		return (IntSource*)(*(long*)a + pos * 12L);
	}

	internal static unsafe Tidepool* GetTidepoolAt(NativeHandle03* a, uint pos) {
		return (Tidepool*)(*(long*)a + pos * 16L);
	}

	internal static unsafe Summit* GetSummitAt(NativeHandle05* a, uint pos) {
		return (Summit*)(*(long*)a + pos * 8L);
	}

	internal static unsafe Spruce* GetSpruceAt(NativeHandle07* a, uint pos) {
		return (Spruce*)(*(long*)a + pos * 12L);
	}

	internal static unsafe UintSource* GetUintSourceAt(NativeHandle09* a, uint pos) {
		return (UintSource*)(*(long*)a + pos * 16L);
	}

	/// <summary>
	/// Clears the first four bytes, like the other four-byte Init methods that follow.
	/// </summary>
	internal static unsafe Maple* InitMaple(Maple* a) {
		*(int*)a = 0;
		return a;
	}

	internal static unsafe Alder* InitAlder(Alder* a) {
		*(int*)a = 0;
		return a;
	}

	internal static unsafe Hazel* InitHazel(Hazel* a) {
		*(int*)a = 0;
		return a;
	}

	internal static unsafe Rowan* InitRowan(Rowan* a) {
		*(int*)a = 0;
		return a;
	}

	internal static unsafe Larch* InitLarch(Larch* a) {
		*(int*)a = 0;
		return a;
	}

	internal static unsafe Poplar* InitPoplar(Poplar* a) {
		*(int*)a = 0;
		return a;
	}

	internal static unsafe Elm* InitElm(Elm* a) {
		*(int*)a = 0;
		return a;
	}

	internal static unsafe Linden* InitLinden(Linden* a) {
		*(int*)a = 0;
		return a;
	}

	internal static unsafe Sorrel* InitSorrel(Sorrel* a) {
		*(int*)a = 0;
		return a;
	}

	internal static unsafe float* GetUplandFloats(Upland* a) {
		return (float*)*(long*)a;
	}

	internal static unsafe uint* GetZephyrUInts(Zephyr* a) {
		return (uint*)*(long*)a;
	}

	internal static unsafe Grove* GetGroves(NativeHandle107* a) {
		return (Grove*)*(long*)a;
	}

	internal static unsafe Marsh* GetMarshes(NativeHandle108* a) {
		return (Marsh*)*(long*)a;
	}

	internal static unsafe Cove* GetCoves(NativeHandle109* a) {
		return (Cove*)*(long*)a;
	}

	internal static unsafe bool* GetRidgeBools(Ridge* a) {
		return (bool*)*(long*)a;
	}

	internal static unsafe int* GetWillowInts(Willow* a) {
		return (int*)*(long*)a;
	}

	internal static unsafe NativeHandle* GetNativeHandles(NativeHandle132* a) {
		return (NativeHandle*)*(long*)a;
	}

	internal static unsafe Plateau* GetPlateaus(NativeHandle134* a) {
		return (Plateau*)*(long*)a;
	}

	internal static unsafe Reef* GetReefs(Beacon* a) {
		return (Reef*)*(long*)a;
	}

	internal static unsafe WnHandle* GetWnHandles(Dune* a) {
		return (WnHandle*)*(long*)a;
	}

	internal static unsafe IntSource* GetIntSources(Fjord* a) {
		return (IntSource*)*(long*)a;
	}

	internal static unsafe Tidepool* GetTidepools(Harbor* a) {
		return (Tidepool*)*(long*)a;
	}

	internal static unsafe Summit* GetSummits(Juniper* a) {
		return (Summit*)*(long*)a;
	}

	internal static unsafe Spruce* GetSpruces(Lagoon* a) {
		return (Spruce*)*(long*)a;
	}

	internal static unsafe UintSource* GetUintSources(Nebula* a) {
		return (UintSource*)*(long*)a;
	}

	internal static unsafe IntSource* IdentityIntSource(IntSource* a) {
		return a;
	}

	internal static unsafe Spruce* IdentitySpruce(Spruce* a) {
		return a;
	}

	/// <summary>
	/// Applies the same GrowCapacity guard as ReserveBakeTargets, so a wishedSize of 0 requests a
	/// capacity of 8.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ReserveLinks(NativeHandle67* a, uint wishedSize) {
		uint capacity = GrowCapacity(wishedSize);
		if (capacity >= wishedSize)
			return ResizeLinks(a, capacity);
		return false;
	}

	internal static unsafe void DestroyLinkRange(NativeBlock058* a, uint start, uint end) {
		DestroyLinks((CLink*)*(long*)a, start, end);
	}

	internal static unsafe CLink* ConstructLinkCopy(CLink* @object, CLink* copy) {
		CLink* result;
		CMemSpecializer* specializer = (CMemSpecializer*)4294967295L;
		CLink* memory = @object;
		bool constructed = false;
		try {
			result = @object != null ? CopyLink(@object, copy) : null;
			constructed = true;
		} finally {
			if (!constructed) {
				delete((void*)memory, specializer, (void*)@object);
			}
		}
		return result;
	}

	/// <summary>
	/// Grows before resizing, so a wishedSize of 16 requests a capacity of 32.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ReserveStrings(NativeHandle58* a, uint wishedSize) {
		uint capacity = GrowCapacity(wishedSize);
		if (capacity >= wishedSize)
			return ResizeStrings(a, capacity);
		return false;
	}

	/// <summary>
	/// Releases with Arena origin and zeroes the slot, after which GetRidgeBools returns null for
	/// this Ridge.
	/// </summary>
	internal static unsafe void FreeRidge(Ridge* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeHandle13(NativeHandle13* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeWillow(Willow* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeHandle18(NativeHandle18* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeHandle22(NativeHandle22* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeZephyr(Zephyr* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeHandle16(NativeHandle16* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeUpland(Upland* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeHandle132(NativeHandle132* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeBlock127(NativeBlock127* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeHandle134(NativeHandle134* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeBlock129(NativeBlock129* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeBeacon(Beacon* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeBlock131(NativeBlock131* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeDune(Dune* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeBlock133(NativeBlock133* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeFjord(Fjord* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeHandle01(NativeHandle01* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeHarbor(Harbor* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeHandle03(NativeHandle03* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeJuniper(Juniper* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeHandle05(NativeHandle05* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeLagoon(Lagoon* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	internal static unsafe void FreeHandle07(NativeHandle07* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}

	/// <summary>
	/// Clears the slot only after CommitMemoryRegion returns, so if that call throws, the pointer
	/// stays in place.
	/// </summary>
	internal static unsafe void FreeNebula(Nebula* a) {
		ulong n = (ulong)*(long*)a;
		if (n != 0) {
			CommitMemoryRegion((void*)n, EOrigin.Arena);
			*(long*)a = 0;
		}
	}
}
