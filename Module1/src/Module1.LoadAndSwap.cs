internal partial class Module1
{
	/// <summary>
	/// Origin passed to CommitMemoryRegion only by DestroyMediumCollection; every other release in
	/// this class passes default(EOrigin) instead.
	/// </summary>
	private const PopcornFX.Mem.EOrigin ObjectOrigin = (PopcornFX.Mem.EOrigin)int.MinValue;

	/// <summary>
	/// Handle types here keep their target pointer in their first pointer-sized word. The Load
	/// methods read that word and return it as is, with no null check.
	/// </summary>
	internal unsafe static PopcornFX.COvenBakeConfig_TextureAtlas* LoadTextureAtlasPointer(PopcornFX.Reed* a)
	{
		return *(PopcornFX.COvenBakeConfig_TextureAtlas**)a;
	}

	/// <summary>
	/// Assign methods forward the store to a slot helper and return the destination handle, so
	/// calls can be chained.
	/// </summary>
	internal unsafe static PopcornFX.RectangleListRef* AssignRectangleList(PopcornFX.RectangleListRef* a, PopcornFX.CRectangleList* assign)
	{
		Module1.AssignRectangleListSlot((PopcornFX.Peat*)a, assign);
		return a;
	}

	/// <summary>
	/// Same read as LoadBlockRefPointer: both return the BlockRef pointer stored at the start of a
	/// Hub.
	/// </summary>
	internal unsafe static PopcornFX.BlockOwner.BlockRef* LoadBlockPointer(PopcornFX.Hub* a)
	{
		return *(PopcornFX.BlockOwner.BlockRef**)a;
	}

	/// <summary>
	/// The cast lets a BlockRefHandle share AssignBlockSlot with Hub slots, because the handle's
	/// first word is treated as the Hub slot.
	/// </summary>
	internal unsafe static PopcornFX.BlockRefHandle* AssignBlockRef(PopcornFX.BlockRefHandle* a, PopcornFX.BlockOwner.BlockRef* assign)
	{
		Module1.AssignBlockSlot((PopcornFX.Hub*)a, assign);
		return a;
	}

	internal unsafe static PopcornFX.BlockOwner.BlockRef* LoadBlockRefPointer(PopcornFX.Hub* a)
	{
		return *(PopcornFX.BlockOwner.BlockRef**)a;
	}

	/// <summary>
	/// The release itself happens in ReleaseHandleSlot. ClearHandle, by contrast, only zeroes the
	/// word.
	/// </summary>
	internal unsafe static void ReleaseHandle(PopcornFX.HandleOwner* a)
	{
		Module1.ReleaseHandleSlot((PopcornFX.Moor*)a);
	}

	/// <summary>
	/// Writes 0 over the first eight bytes without calling ReleaseHandleSlot. Use it only on a slot
	/// that holds nothing, or whose target is released by another path. Returns a.
	/// </summary>
	internal unsafe static PopcornFX.HandleOwner* ClearHandle(PopcornFX.HandleOwner* a)
	{
		*(long*)a = 0L;
		return a;
	}

	internal unsafe static PopcornFX.HandleOwner* AssignHandleTarget(PopcornFX.HandleOwner* a, PopcornFX.HandleTarget* assign)
	{
		Module1.AssignHandleSlot((PopcornFX.Moor*)a, assign);
		return a;
	}

	/// <summary>
	/// Copies the target pointer out of assign and stores it through AssignHandleSlot; assign keeps
	/// its pointer.
	/// </summary>
	internal unsafe static PopcornFX.HandleOwner* AssignHandleFromHandle(PopcornFX.HandleOwner* a, PopcornFX.HandleOwner* assign)
	{
		Module1.AssignHandleSlot((PopcornFX.Moor*)a, *(PopcornFX.HandleTarget**)assign);
		return a;
	}

	/// <summary>
	/// LoadHandleTarget and LoadHandleSlot read the same word and return the same pointer.
	/// </summary>
	internal unsafe static PopcornFX.HandleTarget* LoadHandleTarget(PopcornFX.Moor* a)
	{
		return *(PopcornFX.HandleTarget**)a;
	}

	internal unsafe static PopcornFX.HandleTarget* LoadHandleSlot(PopcornFX.Moor* a)
	{
		return *(PopcornFX.HandleTarget**)a;
	}

	internal unsafe static PopcornFX.Moor* ClearHandleSlot(PopcornFX.Moor* a)
	{
		*(long*)a = 0L;
		return a;
	}

	internal unsafe static void SwapUints(uint* a, uint* b)
	{
		uint num = *a;
		*a = *b;
		*b = num;
	}

	/// <summary>
	/// The lower bound is tested first, so when min exceeds max, v below min gives min and v above
	/// gives max. Example: ClampInt(5, 0, 3) gives 3 and ClampInt(-2, 0, 3) gives 0.
	/// </summary>
	internal static int ClampInt(int v, int min, int max)
	{
		int result;
		if (v < min)
		{
			result = min;
		}
		else
		{
			int result2;
			if (v <= max)
			{
				result2 = v;
			}
			else
			{
				result2 = max;
			}
			result = result2;
		}
		return result;
	}

	/// <summary>
	/// Zero is rejected by the first test. For other values, value &amp; (value - 1) removes the
	/// lowest set bit, so it is zero only when one bit is set. Example: 8 gives 7 &amp; 8 = 0,
	/// true; 6 gives 5 &amp; 6 = 4, false.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IsPowerOfTwo(uint value)
	{
		int result;
		if (value != 0u && ((value - 1u & value) == 0u))
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return (byte)result != 0;
	}

	/// <summary>
	/// Both map calls forward to the entry helpers with the CString key. The result points at the
	/// stored SImageDesc pointer, not at a copy of it.
	/// </summary>
	internal unsafe static HHBridge.SImageDesc** FindImageDesc(PopcornFX.BlockOwner* a, PopcornFX.CString* key)
	{
		return Module1.FindImageDescEntry(a, key);
	}

	internal unsafe static HHBridge.SImageDesc** InsertImageDesc(PopcornFX.BlockOwner* a, PopcornFX.CString* key, HHBridge.SImageDesc** objectToAdd)
	{
		return Module1.InsertImageDescEntry(a, key, objectToAdd);
	}

	/// <summary>
	/// Zero counts as non-negative: 0 and 7 give 1, while -3 gives -1.
	/// </summary>
	internal static int SignFromNonNegative(int x)
	{
		int num = -1;
		if (x >= 0)
		{
			num = -num;
		}
		return num;
	}

	/// <summary>
	/// The byte size is count * 12 computed in ulong, so it does not wrap in 32 bits. Example:
	/// count 100 requests 1200 bytes at the given alignment with the default origin.
	/// </summary>
	internal unsafe static PopcornFX.PackedRecord12* AllocateRecords12(PopcornFX.Mem.TAllocHelper* a, uint count, uint alignment)
	{
		return (PopcornFX.PackedRecord12*)Module1.ReserveMemoryRegion(count * 12ul, alignment, default(PopcornFX.Mem.EOrigin));
	}

	internal unsafe static PopcornFX.PackedRecord16* AllocateRecords16(PopcornFX.Mem.TAllocHelper* a, uint count, uint alignment)
	{
		return (PopcornFX.PackedRecord16*)Module1.ReserveMemoryRegion(count * 16ul, alignment, default(PopcornFX.Mem.EOrigin));
	}

	/// <summary>
	/// Resolves through TurbulenceSamplerHandler before the cast, whereas AsTurbulenceDescriptor
	/// below is a plain cast with no lookup.
	/// </summary>
	internal unsafe static PopcornFX.CParticleSamplerProceduralTurbulence* AsSamplerTurbulence(PopcornFX.CBaseObject* ptr)
	{
		return (PopcornFX.CParticleSamplerProceduralTurbulence*)Module1.ResolveHandlerObject(ptr, Module1.TurbulenceSamplerHandler);
	}

	internal unsafe static PopcornFX.CParticleSamplerDescriptor_Turbulence* AsTurbulenceDescriptor(PopcornFX.CParticleSamplerDescriptor* ptr)
	{
		return (PopcornFX.CParticleSamplerDescriptor_Turbulence*)ptr;
	}

	internal unsafe static CNEdEditorBackdrop_VectorField* AsVectorField(PopcornFX.CBaseObject* ptr)
	{
		return (CNEdEditorBackdrop_VectorField*)Module1.ResolveHandlerObject(ptr, Module1.VectorFieldBackdropHandler);
	}

	/// <summary>
	/// Reads the turbulence descriptor pointer from the Nook source and stores it into the sampler
	/// slot; the source keeps its pointer.
	/// </summary>
	internal unsafe static PopcornFX.SamplerRef* AssignSamplerFromSource(PopcornFX.SamplerRef* a, PopcornFX.Nook* assign)
	{
		Module1.AssignSamplerSlot((PopcornFX.Mesa*)a, *(PopcornFX.CParticleSamplerDescriptor_Turbulence**)assign);
		return a;
	}

	/// <summary>
	/// Compares the two stored addresses as unsigned 64-bit values and returns the slot holding the
	/// lower one. On a tie, a is returned.
	/// </summary>
	internal unsafe static PopcornFX.AddressPointer** PickLowerAddress(PopcornFX.AddressPointer** a, PopcornFX.AddressPointer** b)
	{
		PopcornFX.AddressPointer** result;
		if ((ulong)(*(long*)b) >= (ulong)(*(long*)a))
		{
			result = a;
		}
		else
		{
			result = b;
		}
		return result;
	}

	/// <summary>
	/// True when the low four bits are clear: 48 gives true, 50 gives false.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IsAligned16(uint ptr)
	{
		return (ptr & 15u) == 0u;
	}

	/// <summary>
	/// Adds 15, then masks off the low four bits. This rounds up to the next multiple of 16 and
	/// leaves multiples unchanged: 17 becomes 32, 32 stays 32. Values above the largest multiple of
	/// 16 wrap to 0.
	/// </summary>
	internal static ulong AlignUp16(ulong ptr)
	{
		return ptr + 15ul & 18446744073709551600ul;
	}

	/// <summary>
	/// Dereferences the source to get its CBaseObject pointer, then resolves that through
	/// TextureAtlasHandler before the cast.
	/// </summary>
	internal unsafe static PopcornFX.COvenBakeConfig_TextureAtlas* LoadAtlasFromSource(PopcornFX.AtlasSource* ptr)
	{
		return (PopcornFX.COvenBakeConfig_TextureAtlas*)Module1.ResolveBaseObject(*(PopcornFX.CBaseObject**)ptr, Module1.TextureAtlasHandler);
	}

	/// <summary>
	/// These overloads take the raw pointer out of the reference and pass it to the manager
	/// overload of the same name.
	/// </summary>
	internal unsafe static void DisposeResource(PopcornFX.CResourceManager* a, PopcornFX.ResourceRefA* resource)
	{
		Module1.DisposeResource(a, *(PopcornFX.CImage**)resource);
	}

	internal unsafe static void DisposeRectangleListResource(PopcornFX.CResourceManager* a, PopcornFX.RectangleListRef* resource)
	{
		Module1.DisposeRectangleListResource(a, *(PopcornFX.CRectangleList**)resource);
	}

	/// <summary>
	/// Passes value + 1 to NextPowerOfTwo. For uint.MaxValue, the addition wraps to 0 before the
	/// call.
	/// </summary>
	internal static uint RoundUpPow2Successor(uint value)
	{
		return Module1.NextPowerOfTwo(value + 1u);
	}

	/// <summary>
	/// Eight bytes per BlockRefHandle, with the size computed in ulong: count 4 requests 32 bytes.
	/// </summary>
	internal unsafe static PopcornFX.BlockRefHandle* AllocateBlockRefs8(PopcornFX.Mem.TAllocHelper* a, uint count, uint alignment)
	{
		return (PopcornFX.BlockRefHandle*)Module1.ReserveMemoryRegion(count * 8ul, alignment, default(PopcornFX.Mem.EOrigin));
	}

	internal unsafe static void SwapBlockRefHandles(PopcornFX.BlockRefHandle** a, PopcornFX.BlockRefHandle** b)
	{
		PopcornFX.BlockRefHandle* handle = *a;
		*a = *b;
		*b = handle;
	}

	/// <summary>
	/// Empty body; the other NoOpHook methods below are likewise empty and take no arguments.
	/// </summary>
	internal unsafe static void NoOpHookOne()
	{
	}

	internal unsafe static void NoOpHookTwo()
	{
	}

	internal unsafe static void NoOpHookThree()
	{
	}

	/// <summary>
	/// Exchanges only the stored pointer words of the two slots. Nothing is released or counted, so
	/// whatever each slot held moves with its pointer. The other Swap methods follow the same
	/// pattern.
	/// </summary>
	internal unsafe static void SwapRefCountedBuffers(PopcornFX.Quill* a, PopcornFX.Quill* other)
	{
		PopcornFX.CRefCountedMemoryBuffer* cref = *(PopcornFX.CRefCountedMemoryBuffer**)a;
		*(PopcornFX.CRefCountedMemoryBuffer**)a = *(PopcornFX.CRefCountedMemoryBuffer**)other;
		*(PopcornFX.CRefCountedMemoryBuffer**)other = cref;
	}

	internal unsafe static void SwapImages(PopcornFX.Moss* a, PopcornFX.Moss* other)
	{
		PopcornFX.CImage* anon = *(PopcornFX.CImage**)a;
		*(PopcornFX.CImage**)a = *(PopcornFX.CImage**)other;
		*(PopcornFX.CImage**)other = anon;
	}

	internal unsafe static PopcornFX.CParticleSamplerDescriptor_Turbulence* LoadSamplerTurbulence(PopcornFX.Nook* a)
	{
		return *(PopcornFX.CParticleSamplerDescriptor_Turbulence**)a;
	}

	internal unsafe static void SwapRectangleLists(PopcornFX.Peat* a, PopcornFX.Peat* other)
	{
		PopcornFX.CRectangleList* crectangleList = *(PopcornFX.CRectangleList**)a;
		*(PopcornFX.CRectangleList**)a = *(PopcornFX.CRectangleList**)other;
		*(PopcornFX.CRectangleList**)other = crectangleList;
	}

	internal unsafe static PopcornFX.TargetRef* LoadTargetPointer(PopcornFX.NativeHandle38* a)
	{
		return *(PopcornFX.TargetRef**)a;
	}

	/// <summary>
	/// Same word exchange for sampler slots; neither descriptor is touched.
	/// </summary>
	internal unsafe static void SwapSamplerHandles(PopcornFX.Mesa* a, PopcornFX.Mesa* other)
	{
		PopcornFX.CParticleSamplerDescriptor_Turbulence* cparticleSamplerDescriptor_Turbulence = *(PopcornFX.CParticleSamplerDescriptor_Turbulence**)a;
		*(PopcornFX.CParticleSamplerDescriptor_Turbulence**)a = *(PopcornFX.CParticleSamplerDescriptor_Turbulence**)other;
		*(PopcornFX.CParticleSamplerDescriptor_Turbulence**)other = cparticleSamplerDescriptor_Turbulence;
	}

	internal unsafe static void SwapTextureImages(PopcornFX.Spire* a, PopcornFX.Spire* other)
	{
		PopcornFX.CTextureVirtualData_Image* ctextureVirtualData_Image = *(PopcornFX.CTextureVirtualData_Image**)a;
		*(PopcornFX.CTextureVirtualData_Image**)a = *(PopcornFX.CTextureVirtualData_Image**)other;
		*(PopcornFX.CTextureVirtualData_Image**)other = ctextureVirtualData_Image;
	}

	internal unsafe static void SwapTextureAtlases(PopcornFX.Reed* a, PopcornFX.Reed* other)
	{
		PopcornFX.COvenBakeConfig_TextureAtlas* cbakeConfig_TextureAtlas = *(PopcornFX.COvenBakeConfig_TextureAtlas**)a;
		*(PopcornFX.COvenBakeConfig_TextureAtlas**)a = *(PopcornFX.COvenBakeConfig_TextureAtlas**)other;
		*(PopcornFX.COvenBakeConfig_TextureAtlas**)other = cbakeConfig_TextureAtlas;
	}

	/// <summary>
	/// Releases through the Hub slot helper, mirroring ReleaseHandle for HandleOwner slots.
	/// </summary>
	internal unsafe static void ReleaseBlockRefHandle(PopcornFX.BlockRefHandle* a)
	{
		Module1.ReleaseHubSlot((PopcornFX.Hub*)a);
	}

	internal unsafe static PopcornFX.BlockRefHandle* AssignBlockRefFromHandle(PopcornFX.BlockRefHandle* a, PopcornFX.BlockRefHandle* assign)
	{
		Module1.AssignBlockSlot((PopcornFX.Hub*)a, *(PopcornFX.BlockOwner.BlockRef**)assign);
		return a;
	}

	internal unsafe static void SwapBlockHandles(PopcornFX.Hub* a, PopcornFX.Hub* other)
	{
		PopcornFX.BlockOwner.BlockRef* blockRef = *(PopcornFX.BlockOwner.BlockRef**)a;
		*(PopcornFX.BlockOwner.BlockRef**)a = *(PopcornFX.BlockOwner.BlockRef**)other;
		*(PopcornFX.BlockOwner.BlockRef**)other = blockRef;
	}

	internal unsafe static void SwapHandleSlots(PopcornFX.Moor* a, PopcornFX.Moor* other)
	{
		PopcornFX.HandleTarget* anon = *(PopcornFX.HandleTarget**)a;
		*(PopcornFX.HandleTarget**)a = *(PopcornFX.HandleTarget**)other;
		*(PopcornFX.HandleTarget**)other = anon;
	}

	/// <summary>
	/// In unchecked arithmetic, int.MinValue negates to itself, so that input comes back unchanged
	/// and still negative.
	/// </summary>
	internal static int AbsoluteValue(int v)
	{
		int result;
		if (v >= 0)
		{
			result = v;
		}
		else
		{
			result = -v;
		}
		return result;
	}

	/// <summary>
	/// Unlike IsPowerOfTwo, zero passes here: 0 - 1 wraps to uint.MaxValue, and ANDing that with 0
	/// gives 0.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IsPowerOfTwoOrZero(uint value)
	{
		return (value - 1u & value) == 0u;
	}

	/// <summary>
	/// Rounds the request with RoundUpCapacity and resizes only when the rounded value is not below
	/// wishedSize. Otherwise it returns false, and ResizeTarget is never called because &amp;&amp;
	/// short-circuits.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal unsafe static bool EnsureTargetSize(PopcornFX.NativeHandle38* a, uint wishedSize)
	{
		uint num = Module1.RoundUpCapacity(wishedSize);
		return num >= wishedSize && Module1.ResizeTarget(a, num);
	}

	internal unsafe static void SwapRefCountedBufferPointers(PopcornFX.CRefCountedMemoryBuffer** a, PopcornFX.CRefCountedMemoryBuffer** b)
	{
		PopcornFX.CRefCountedMemoryBuffer* cref = *a;
		*a = *b;
		*b = cref;
	}

	internal unsafe static void SwapImagePointers(PopcornFX.CImage** a, PopcornFX.CImage** b)
	{
		PopcornFX.CImage* anon = *a;
		*a = *b;
		*b = anon;
	}

	internal unsafe static void SwapRectangleListPointers(PopcornFX.CRectangleList** a, PopcornFX.CRectangleList** b)
	{
		PopcornFX.CRectangleList* crectangleList = *a;
		*a = *b;
		*b = crectangleList;
	}

	internal unsafe static void SwapTurbulencePointers(PopcornFX.CParticleSamplerDescriptor_Turbulence** a, PopcornFX.CParticleSamplerDescriptor_Turbulence** b)
	{
		PopcornFX.CParticleSamplerDescriptor_Turbulence* cparticleSamplerDescriptor_Turbulence = *a;
		*a = *b;
		*b = cparticleSamplerDescriptor_Turbulence;
	}

	internal unsafe static void SwapTextureImagePointers(PopcornFX.CTextureVirtualData_Image** a, PopcornFX.CTextureVirtualData_Image** b)
	{
		PopcornFX.CTextureVirtualData_Image* ctextureVirtualData_Image = *a;
		*a = *b;
		*b = ctextureVirtualData_Image;
	}

	internal unsafe static void SwapAtlasPointers(PopcornFX.COvenBakeConfig_TextureAtlas** a, PopcornFX.COvenBakeConfig_TextureAtlas** b)
	{
		PopcornFX.COvenBakeConfig_TextureAtlas* cbakeConfig_TextureAtlas = *a;
		*a = *b;
		*b = cbakeConfig_TextureAtlas;
	}

	internal unsafe static void SwapBlockRefPointers(PopcornFX.BlockOwner.BlockRef** a, PopcornFX.BlockOwner.BlockRef** b)
	{
		PopcornFX.BlockOwner.BlockRef* blockRef = *a;
		*a = *b;
		*b = blockRef;
	}

	internal unsafe static void SwapHandleTargetPointers(PopcornFX.HandleTarget** a, PopcornFX.HandleTarget** b)
	{
		PopcornFX.HandleTarget* anon = *a;
		*a = *b;
		*b = anon;
	}

	/// <summary>
	/// Same store path as AssignHandleTarget, but it takes a BlockRef and goes through
	/// AssignHandleSlotBlockRef.
	/// </summary>
	internal unsafe static PopcornFX.HandleOwner* AssignHandleBlockRef(PopcornFX.HandleOwner* a, PopcornFX.BlockOwner.BlockRef* assign)
	{
		Module1.AssignHandleSlotBlockRef((PopcornFX.Moor*)a, assign);
		return a;
	}

	/// <summary>
	/// Passes length as both the second and the third argument of HashMemoryBlock.
	/// </summary>
	internal unsafe static uint HashBytes(void* data, uint length)
	{
		return Module1.HashMemoryBlock(data, length, length);
	}

	/// <summary>
	/// Parallel bit count. Each step adds neighbouring fields of 1, 2, then 4 bits using masks
	/// 0x55555555, 0x33333333 and 0x0F0F0F0F, then folds the bytes and halves together. The final
	/// &amp; 255 keeps the total, which is at most 32. Example: 11 (1011) becomes 6 (01|10), then
	/// 3, and 3 is returned.
	/// </summary>
	internal static uint CountSetBits(uint value)
	{
		value = (value >> 1 & 1431655765u) + (value & 1431655765u);
		value = (value >> 2 & 858993459u) + (value & 858993459u);
		value = (value >> 4 & 252645135u) + (value & 252645135u);
		value += value >> 8;
		return (value >> 16) + value & 255u;
	}

	/// <summary>
	/// Negates IsStringEqualToText, which compares the CString with the sbyte text.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal unsafe static bool StringNotEquals(PopcornFX.CString* a, sbyte* other)
	{
		return !Module1.IsStringEqualToText(a, other);
	}

	/// <summary>
	/// The proximity database and LinkRef are both released through ReleaseLinkBuffer by treating
	/// their start as a NativeBlock085.
	/// </summary>
	internal unsafe static void ClearProximityDatabase(HHBridge.CProximityDatabase* a)
	{
		Module1.ReleaseLinkBuffer((PopcornFX.NativeBlock085*)a);
	}

	internal unsafe static void ClearLinkRef(PopcornFX.LinkRef* a)
	{
		Module1.ReleaseLinkBuffer((PopcornFX.NativeBlock085*)a);
	}

	internal unsafe static void ClearBlockSetRef(PopcornFX.BlockSetRef* a)
	{
		Module1.ReleaseBlockList((PopcornFX.NativeBlock019*)a);
	}

	internal unsafe static void ClearEntrySetRef(PopcornFX.EntrySetRef* a)
	{
		Module1.ReleaseEntryList((PopcornFX.NativeBlock089*)a);
	}

	internal unsafe static void NoOpCBlock(HHBridge.CBlock* a)
	{
	}

	/// <summary>
	/// Reinterprets the reference as the handle itself; no pointer is read through it.
	/// </summary>
	internal unsafe static PopcornFX.NativeHandle* AsFkVector(PopcornFX.NativeHandleRef* a)
	{
		return (PopcornFX.NativeHandle*)a;
	}

	internal unsafe static PopcornFX.BlockBuffer* LoadBlockBufferFromLink(PopcornFX.NativeBlock085* a)
	{
		return *(PopcornFX.BlockBuffer**)a;
	}

	/// <summary>
	/// The element address is the buffer pointer in the first word plus pos * 52, computed in 64
	/// bits: pos 3 gives base + 156. pos is not checked against any count, so callers must keep it
	/// in range.
	/// </summary>
	internal unsafe static HHBridge.CBlock* GetBlockAt(PopcornFX.NativeBlock019* a, uint pos)
	{
		return (HHBridge.CBlock*)((long)(pos * 52ul) + *(long*)a);
	}

	/// <summary>
	/// Same scheme with a 48-byte stride: pos 2 gives base + 96, with no range check.
	/// </summary>
	internal unsafe static PopcornFX.EntryItem* GetEntryAt(PopcornFX.NativeBlock089* a, uint pos)
	{
		return (PopcornFX.EntryItem*)((long)(pos * 48ul) + *(long*)a);
	}

	/// <summary>
	/// Frees only a non-null buffer, then zeroes the word, so a second call finds null and does
	/// nothing. The other Release methods that call CommitMemoryRegion repeat this pattern.
	/// </summary>
	internal unsafe static void ReleaseBlockBuffer(PopcornFX.BlockBufferHandle* a)
	{
		void* num = *(void**)a;
		if (num != null)
		{
			Module1.CommitMemoryRegion(num, default(PopcornFX.Mem.EOrigin));
			*(long*)a = 0L;
		}
	}

	internal unsafe static void NoOpEntryItem(PopcornFX.EntryItem* a)
	{
	}

	/// <summary>
	/// Plain cast: the EntryItem address is taken as a CLinkConnector.
	/// </summary>
	internal unsafe static HHBridge.CLinkConnector* AsLinkConnector(PopcornFX.EntryItem* a)
	{
		return (HHBridge.CLinkConnector*)a;
	}

	internal unsafe static PopcornFX.BlockBuffer* LoadBlockBufferTarget(PopcornFX.NativeBlock085* a)
	{
		return *(PopcornFX.BlockBuffer**)a;
	}

	internal unsafe static HHBridge.CBlock* LoadBlockSlotTarget(PopcornFX.NativeHandle28* a)
	{
		return *(HHBridge.CBlock**)a;
	}

	internal unsafe static PopcornFX.EntryItem* LoadEntryItemTarget(PopcornFX.NativeHandle95* a)
	{
		return *(PopcornFX.EntryItem**)a;
	}

	/// <summary>
	/// True when the table is too full for count (as in ExceedsCapacity) or, past 32 slots, too
	/// sparse (as in IsSparse). NextCapacity then picks the new size.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool NeedsGrowth(uint count, uint size)
	{
		bool result;
		if ((count * 2u + 1u > size) || (size > 32u && count << 3 < size))
		{
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Growing doubles sizes of 16 or more and jumps straight to 32 below that; otherwise the size
	/// is halved. Example: count 8 at size 16 gives 17 &gt; 16, so 32; count 3 at size 64 gives 32.
	/// One call halves only once.
	/// </summary>
	internal static uint NextCapacity(uint count, uint size)
	{
		uint result;
		if (count * 2u + 1u > size)
		{
			if (size >= 16u)
			{
				result = size * 2u;
			}
			else
			{
				result = 32u;
			}
		}
		else
		{
			result = size >> 1;
		}
		return result;
	}

	internal unsafe static PopcornFX.BlockBuffer* LoadBlockBufferFromBytes(PopcornFX.NativeHandle91* a)
	{
		return *(PopcornFX.BlockBuffer**)a;
	}

	/// <summary>
	/// Empty body: hit is ignored and nothing is written to a.
	/// </summary>
	internal unsafe static void SetHitFlag(PopcornFX.HitFlagTarget* a, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool hit)
	{
	}

	/// <summary>
	/// Full when 2 * count + 1 exceeds size: count 8 in 16 slots is full, count 7 is not. The
	/// product is uint and wraps for counts of 2^31 or more.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool ExceedsCapacity(uint count, uint size)
	{
		return count * 2u + 1u > size;
	}

	/// <summary>
	/// Sparse only above 32 slots and with fewer than one eighth in use: count 7 in 64 slots gives
	/// 56 &lt; 64, true. Size 32 is never sparse.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IsSparse(uint count, uint size)
	{
		return size > 32u && count << 3 < size;
	}

	/// <summary>
	/// Starting size 16. NextCapacity moves any size under 16 straight to 32 when growing.
	/// </summary>
	internal static uint DefaultCapacity()
	{
		return 16u;
	}

	/// <summary>
	/// Hashes the eight bytes of the pointer value stored at bufferToHash, that is the address, not
	/// the object it points to.
	/// </summary>
	internal unsafe static uint HashPointer8(PopcornFX.CBaseObject** bufferToHash)
	{
		return Module1.HashMemoryBlock((void*)bufferToHash, 8u, 8u);
	}

	internal unsafe static void ReleaseByteBuffer(PopcornFX.NativeHandle91* a)
	{
		void* num = *(void**)a;
		if (num != null)
		{
			Module1.CommitMemoryRegion(num, default(PopcornFX.Mem.EOrigin));
			*(long*)a = 0L;
		}
	}

	internal unsafe static void ReleaseBlockSlot(PopcornFX.NativeHandle28* a)
	{
		void* num = *(void**)a;
		if (num != null)
		{
			Module1.CommitMemoryRegion(num, default(PopcornFX.Mem.EOrigin));
			*(long*)a = 0L;
		}
	}

	internal unsafe static void ReleaseEntrySlot(PopcornFX.NativeHandle95* a)
	{
		void* num = *(void**)a;
		if (num != null)
		{
			Module1.CommitMemoryRegion(num, default(PopcornFX.Mem.EOrigin));
			*(long*)a = 0L;
		}
	}

	/// <summary>
	/// ORs the value with itself shifted by 1, 2, 4, 8 and 16 so every bit below the highest set
	/// bit becomes 1, then adds 1. No decrement comes first, so an exact power moves up: 5 gives 8,
	/// 8 gives 16, 0 gives 1. Negative input smears to -1 and returns 0.
	/// </summary>
	internal static int NextPowerOfTwo(int value)
	{
		int num = value;
		uint num2 = 1u;
		do
		{
			num |= num >> (int)num2;
			num2 *= 2u;
		}
		while (num2 < 32u);
		return num + 1;
	}

	internal unsafe static SBlockProxy* LookupBlockProxy(PopcornFX.BlockBufferHandle* a, PopcornFX.CBaseObject** what)
	{
		return Module1.FindBlockProxy(a, what);
	}

	/// <summary>
	/// A NaN v fails both comparisons and is returned as NaN.
	/// </summary>
	internal static float ClampFloat(float v, float min, float max)
	{
		float result;
		if (v < min)
		{
			result = min;
		}
		else
		{
			float result2;
			if (v > max)
			{
				result2 = max;
			}
			else
			{
				result2 = v;
			}
			result = result2;
		}
		return result;
	}

	/// <summary>
	/// Both vector methods write the result into a through their helper and return a for chaining.
	/// </summary>
	internal unsafe static PopcornFX.NativeHandle* AddVectors(PopcornFX.NativeHandle* a, PopcornFX.NativeHandle* v0, PopcornFX.NativeHandle* v1)
	{
		Module1.ComputeSum(a, v0, v1);
		return a;
	}

	internal unsafe static PopcornFX.NativeHandle* SubtractVectors(PopcornFX.NativeHandle* a, PopcornFX.NativeHandle* v0, PopcornFX.NativeHandle* v1)
	{
		Module1.ComputeDifference(a, v0, v1);
		return a;
	}

	internal unsafe static void NoOpBlockProxy(SBlockProxy* @object)
	{
	}

	internal unsafe static void SwapBlockProxyPointers(SBlockProxy** a, SBlockProxy** b)
	{
		SBlockProxy* sblockProxy = *a;
		*a = *b;
		*b = sblockProxy;
	}

	internal unsafe static void NoOpHookFour()
	{
	}

	internal unsafe static PopcornFX.ChunkItem* LoadChunkItemTarget(PopcornFX.NativeHandle92* a)
	{
		return *(PopcornFX.ChunkItem**)a;
	}

	/// <summary>
	/// Same guard as EnsureTargetSize. The byte buffer is reallocated only when the rounded
	/// capacity covers wishedSize.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal unsafe static bool EnsureByteBufferSize(PopcornFX.NativeHandle91* a, uint wishedSize)
	{
		uint num = Module1.RoundUpCapacity(wishedSize);
		return num >= wishedSize && Module1.ReallocByteBuffer(a, num);
	}

	/// <summary>
	/// Passes start and end unchanged, along with the block buffer pointer stored at the start of
	/// a.
	/// </summary>
	internal unsafe static void ResetLinkRange(PopcornFX.NativeBlock085* a, uint start, uint end)
	{
		Module1.ResetBlockBufferRange(*(PopcornFX.BlockBuffer**)a, start, end);
	}

	internal unsafe static void NoOpRangeHandle(PopcornFX.NativeBlock086* a, uint start, uint end)
	{
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal unsafe static bool EnsureChunkSize(PopcornFX.NativeHandle92* a, uint wishedSize)
	{
		uint num = Module1.RoundUpCapacity(wishedSize);
		return num >= wishedSize && Module1.ReallocChunk(a, num);
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal unsafe static bool EnsureBlockSlotSize(PopcornFX.NativeHandle28* a, uint wishedSize)
	{
		uint num = Module1.RoundUpCapacity(wishedSize);
		return num >= wishedSize && Module1.ReallocBlockSlot(a, num);
	}

	internal unsafe static void ResetBlockListRange(PopcornFX.NativeBlock019* a, uint start, uint end)
	{
		Module1.ResetBlockRange(*(HHBridge.CBlock**)a, start, end);
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal unsafe static bool EnsureEntrySlotSize(PopcornFX.NativeHandle95* a, uint wishedSize)
	{
		uint num = Module1.RoundUpCapacity(wishedSize);
		return num >= wishedSize && Module1.ReallocEntrySlot(a, num);
	}

	/// <summary>
	/// ResetEntryItemRange has an empty body, so this only reads the pointer and changes nothing.
	/// </summary>
	internal unsafe static void ResetEntryListRange(PopcornFX.NativeBlock089* a, uint start, uint end)
	{
		Module1.ResetEntryItemRange(*(PopcornFX.EntryItem**)a, start, end);
	}

	/// <summary>
	/// Decrements first so exact powers stay put: 8 becomes 7, smears to 7 and returns 8. 5 becomes
	/// 4, smears to 7 and returns 8. 0 becomes -1, stays -1 and returns 0.
	/// </summary>
	internal static int NextPowerOfTwoMinusOne(int value)
	{
		value--;
		uint num = 1u;
		do
		{
			value |= value >> (int)num;
			num *= 2u;
		}
		while (num < 32u);
		return value + 1;
	}

	internal unsafe static void NoOpChunkRange(PopcornFX.ChunkItem* data, uint start, uint end)
	{
	}

	internal unsafe static void ResetEntryItemRange(PopcornFX.EntryItem* data, uint start, uint end)
	{
	}

	internal unsafe static void ReleaseRangeHandle(PopcornFX.NativeBlock086* a)
	{
		void* num = *(void**)a;
		if (num != null)
		{
			Module1.CommitMemoryRegion(num, default(PopcornFX.Mem.EOrigin));
			*(long*)a = 0L;
		}
	}

	internal unsafe static void ReleaseChunkHandle(PopcornFX.NativeHandle92* a)
	{
		void* num = *(void**)a;
		if (num != null)
		{
			Module1.CommitMemoryRegion(num, default(PopcornFX.Mem.EOrigin));
			*(long*)a = 0L;
		}
	}

	/// <summary>
	/// Returns the pointer to the larger value. On a tie, or when either value is NaN, the
	/// comparison fails and b is returned.
	/// </summary>
	internal unsafe static float* PickLargerFloat(float* a, float* b)
	{
		float* result;
		if (*a > *b)
		{
			result = a;
		}
		else
		{
			result = b;
		}
		return result;
	}

	/// <summary>
	/// Treats the BlockBuffer's start as the range handle and frees that storage; the BlockBuffer
	/// itself is not freed here.
	/// </summary>
	internal unsafe static void ReleaseBlockBufferObject(PopcornFX.BlockBuffer* @object)
	{
		Module1.ReleaseRangeHandle((PopcornFX.NativeBlock086*)@object);
	}

	internal unsafe static void NoOpChunkItemObject(PopcornFX.ChunkItem* @object)
	{
	}

	internal unsafe static void NoOpCBlockObject(HHBridge.CBlock* @object)
	{
	}

	internal unsafe static void NoOpEntryItemObject(PopcornFX.EntryItem* @object)
	{
	}

	/// <summary>
	/// Frees the inner range storage first, then frees a itself only when bit 0 of A_0 is set. a is
	/// returned either way.
	/// </summary>
	internal unsafe static void* DeleteBlockBuffer(PopcornFX.BlockBuffer* a, uint A_0)
	{
		Module1.ReleaseRangeHandle((PopcornFX.NativeBlock086*)a);
		if ((A_0 & 1u) != 0u)
		{
			Module1.delete((void*)a);
		}
		return (void*)a;
	}

	/// <summary>
	/// CBlock has no inner cleanup here, so bit 0 of A_0 alone decides whether a is freed.
	/// </summary>
	internal unsafe static void* DeleteCBlock(HHBridge.CBlock* a, uint A_0)
	{
		if ((A_0 & 1u) != 0u)
		{
			Module1.delete((void*)a);
		}
		return (void*)a;
	}

	internal unsafe static void* DeleteEntryItem(PopcornFX.EntryItem* a, uint A_0)
	{
		if ((A_0 & 1u) != 0u)
		{
			Module1.delete((void*)a);
		}
		return (void*)a;
	}

	internal unsafe static void ReleaseBlockBufferHandle(PopcornFX.BlockBuffer* @object)
	{
		Module1.ReleaseRangeHandle((PopcornFX.NativeBlock086*)@object);
	}

	/// <summary>
	/// Plain uint sum with no wrap to any table size: slot 5 with probe 3 gives 8.
	/// </summary>
	internal static uint ProbeNext(uint slot, uint probeCount)
	{
		return slot + probeCount;
	}

	internal static float SquareRoot(float _X)
	{
		return Module1.sqrtf(_X);
	}

	/// <summary>
	/// Copies through CopyVector, then returns b, the second argument, rather than the destination
	/// a.
	/// </summary>
	internal unsafe static PopcornFX.NativeHandle* AssignVectorFromSource(PopcornFX.NativeHandleRef* a, PopcornFX.NativeHandle* b)
	{
		Module1.CopyVector(a, b);
		return b;
	}

	/// <summary>
	/// GetResourceManager2 and GetResourceManagerInstance return the same static pointer.
	/// </summary>
	internal unsafe static PopcornFX.CResourceManager* GetResourceManager2()
	{
		return Module1.ResourceManagerInstance;
	}

	internal unsafe static void ReleaseBkoHandle(PopcornFX.BkoHandle* a)
	{
		Module1.ReleaseVectorFieldSlot((PopcornFX.Dell*)a);
	}

	internal unsafe static uint* AsUintPointer(PopcornFX.UintSource* a)
	{
		return (uint*)a;
	}

	internal unsafe static int* AsIntPointer(PopcornFX.IntSource* a)
	{
		return (int*)a;
	}

	internal unsafe static PopcornFX.CImageFrame* LoadImageFrame(PopcornFX.NativeBlock032* a)
	{
		return *(PopcornFX.CImageFrame**)a;
	}

	internal unsafe static PopcornFX.CImageMap* LoadImageMap(PopcornFX.NativeBlock033* a)
	{
		return *(PopcornFX.CImageMap**)a;
	}

	internal unsafe static void NoOpReportSource(PopcornFX.ReportSource* a)
	{
	}

	/// <summary>
	/// The message address is the stored base plus index * 24: index 2 gives base + 48. index is
	/// not checked.
	/// </summary>
	internal unsafe static PopcornFX.CParticleBuildReport.SMessage* GetReportMessageAt(PopcornFX.ReportSource* a, uint index)
	{
		return (PopcornFX.CParticleBuildReport.SMessage*)((long)(index * 24ul) + *(long*)a);
	}

	internal unsafe static void NoOpMessageSource(PopcornFX.MessageSource* a)
	{
	}

	/// <summary>
	/// Eight-byte stride per AadItem: index 3 gives base + 24.
	/// </summary>
	internal unsafe static PopcornFX.AadItem* GetAadItemAt(PopcornFX.MessageSource* a, uint index)
	{
		return (PopcornFX.AadItem*)((long)(index * 8ul) + *(long*)a);
	}

	/// <summary>
	/// Releases the medium slot that starts the AadItem.
	/// </summary>
	internal unsafe static void ReleaseAadHandle(PopcornFX.AadItem* a)
	{
		Module1.ReleaseMediumSlot((PopcornFX.Fern*)a);
	}

	internal unsafe static PopcornFX.CParticleMedium* LoadMediumTarget(PopcornFX.Fern* a)
	{
		return *(PopcornFX.CParticleMedium**)a;
	}

	internal unsafe static void NoOpKgItem(PopcornFX.KgItem* a)
	{
	}

	internal unsafe static void ReleaseVectorFieldHandle(PopcornFX.VectorFieldHandle* a)
	{
		Module1.ReleaseVectorFieldSlot((PopcornFX.Dell*)a);
	}

	internal unsafe static void ReleaseEffectHandleA(PopcornFX.EffectHandleA* a)
	{
		Module1.ReleaseEffectSlot((PopcornFX.Tansy*)a);
	}

	internal unsafe static void ReleaseEffectHandleB(PopcornFX.EffectHandleB* a)
	{
		Module1.ReleaseEffectSlotB((PopcornFX.Sorrel*)a);
	}

	internal unsafe static PopcornFX.CVectorField* LoadMediumCollectionTarget(PopcornFX.MediumCollectionRef* a)
	{
		return *(PopcornFX.CVectorField**)a;
	}

	internal unsafe static PopcornFX.CImageFrame* LoadImageFrameFromSource(PopcornFX.NativeHandle41* a)
	{
		return *(PopcornFX.CImageFrame**)a;
	}

	internal unsafe static PopcornFX.CImageMap* LoadImageMapFromSource(PopcornFX.NativeHandle42* a)
	{
		return *(PopcornFX.CImageMap**)a;
	}

	internal unsafe static PopcornFX.CParticleMedium* LoadMediumFromHandle(PopcornFX.Fern* a)
	{
		return *(PopcornFX.CParticleMedium**)a;
	}

	internal unsafe static PopcornFX.CVectorField* LoadVectorFieldFromSlot(PopcornFX.Dell* a)
	{
		return *(PopcornFX.CVectorField**)a;
	}

	internal unsafe static PopcornFX.VectorFieldHandle* AssignVectorField(PopcornFX.VectorFieldHandle* a, PopcornFX.CVectorField* assign)
	{
		Module1.AssignVectorFieldSlot((PopcornFX.Dell*)a, assign);
		return a;
	}

	/// <summary>
	/// Null is ignored. Otherwise the collection's mediums are released before its own memory goes
	/// back through CommitMemoryRegion with ObjectOrigin.
	/// </summary>
	internal unsafe static void DestroyMediumCollection(PopcornFX.CParticleMediumCollection* ptr)
	{
		if (ptr != null)
		{
			Module1.ReleaseParticleMediums(ptr);
			Module1.CommitMemoryRegion((void*)ptr, Module1.ObjectOrigin);
		}
	}

	internal unsafe static void DisposeVectorFieldResource(PopcornFX.CResourceManager* a, PopcornFX.VectorFieldHandle* resource)
	{
		Module1.DisposeVectorFieldResource(a, *(PopcornFX.CVectorField**)resource);
	}

	internal unsafe static void NoOpHookFive()
	{
	}

	internal unsafe static void NoOpHookSix()
	{
	}

	internal unsafe static void NoOpHookSeven()
	{
	}

	internal unsafe static PopcornFX.CParticleBuildReport.SMessage* LoadMessageTarget(PopcornFX.NativeHandle45* a)
	{
		return *(PopcornFX.CParticleBuildReport.SMessage**)a;
	}

	internal unsafe static PopcornFX.AadItem* LoadAadTarget(PopcornFX.NativeHandle118* a)
	{
		return *(PopcornFX.AadItem**)a;
	}

	internal unsafe static PopcornFX.AahItem* LoadAahTarget(PopcornFX.NativeHandle120* a)
	{
		return *(PopcornFX.AahItem**)a;
	}

	internal unsafe static void SwapVectorFieldSlots(PopcornFX.Dell* a, PopcornFX.Dell* other)
	{
		PopcornFX.CVectorField* cvectorField = *(PopcornFX.CVectorField**)a;
		*(PopcornFX.CVectorField**)a = *(PopcornFX.CVectorField**)other;
		*(PopcornFX.CVectorField**)other = cvectorField;
	}

	internal unsafe static PopcornFX.CParticleEffect* LoadEffectTarget(PopcornFX.Tansy* a)
	{
		return *(PopcornFX.CParticleEffect**)a;
	}

	/// <summary>
	/// Releases only the mediums. There is no null test, and the collection's own memory is not
	/// freed, unlike in DestroyMediumCollection.
	/// </summary>
	internal unsafe static void FreeMediumCollection(PopcornFX.CParticleMediumCollection* ptr)
	{
		Module1.ReleaseParticleMediums(ptr);
	}

	internal unsafe static void SwapVectorFieldPointers(PopcornFX.CVectorField** a, PopcornFX.CVectorField** b)
	{
		PopcornFX.CVectorField* cvectorField = *a;
		*a = *b;
		*b = cvectorField;
	}

	/// <summary>
	/// Mediums are always released; bit 0 of A_0 decides whether a itself is freed.
	/// </summary>
	internal unsafe static void* DeleteMediumCollection(PopcornFX.CParticleMediumCollection* a, uint A_0)
	{
		Module1.ReleaseParticleMediums(a);
		if ((A_0 & 1u) != 0u)
		{
			Module1.delete((void*)a);
		}
		return (void*)a;
	}

	internal unsafe static PopcornFX.CResourceManager* GetResourceManagerInstance()
	{
		return Module1.ResourceManagerInstance;
	}

	internal static void NoOpResourcePath(string resourcePath)
	{
	}

	internal unsafe static void NoOpHookEight()
	{
	}

	internal unsafe static void NoOpHookNine()
	{
	}

	internal unsafe static void NoOpHookTen()
	{
	}

	/// <summary>
	/// The upgrade state is released by treating its start as an UpgradeState.
	/// </summary>
	internal unsafe static void ReleaseUpgradeState(PopcornFX.CUpgradeState* a)
	{
		Module1.ReleaseUpgradeStateObject((PopcornFX.UpgradeState*)a);
	}

	internal unsafe static void NoOpUpgradeTaskList(PopcornFX.UpgradeTaskList* a)
	{
	}

	/// <summary>
	/// Eight-byte stride of task pointers: index 4 gives base + 32. The result points into the
	/// array, so writing through it replaces that entry.
	/// </summary>
	internal unsafe static PopcornFX.CUpgradeTask** GetUpgradeTaskAt(PopcornFX.UpgradeTaskList* a, uint index)
	{
		return (PopcornFX.CUpgradeTask**)((long)(index * 8ul) + *(long*)a);
	}

	internal unsafe static void NoOpUpgradeTaskHolder(PopcornFX.UpgradeTaskHolder* a)
	{
	}

	internal unsafe static PopcornFX.CUpgradeTask** LoadUpgradeTaskTarget(PopcornFX.NativeHandle65* a)
	{
		return *(PopcornFX.CUpgradeTask***)a;
	}

	/// <summary>
	/// Stores the state reference through AssignUpgradeStateSlot and returns the destination.
	/// </summary>
	internal unsafe static PopcornFX.UpgradeStateSlot* AssignUpgradeStateRef(PopcornFX.UpgradeStateSlot* a, PopcornFX.UpgradeState.UpgradeStateRef* assign)
	{
		Module1.AssignUpgradeStateSlot((PopcornFX.Kettle*)a, assign);
		return a;
	}

	internal unsafe static PopcornFX.UpgradeState.UpgradeStateRef* LoadUpgradeStateRefTarget(PopcornFX.Kettle* a)
	{
		return *(PopcornFX.UpgradeState.UpgradeStateRef**)a;
	}

	/// <summary>
	/// Zeroes the word without ReleaseBindingSlot, as ClearHandle does for handles.
	/// </summary>
	internal unsafe static PopcornFX.UpgradeBindingHandle* ClearBindingHandle(PopcornFX.UpgradeBindingHandle* a)
	{
		*(long*)a = 0L;
		return a;
	}

	internal unsafe static void ReleaseBindingHandle(PopcornFX.UpgradeBindingHandle* a)
	{
		Module1.ReleaseBindingSlot((PopcornFX.Pond*)a);
	}

	internal unsafe static PopcornFX.UpgradeBindingHandle* AssignBindingRef(PopcornFX.UpgradeBindingHandle* a, PopcornFX.UpgradeBindingRef* assign)
	{
		Module1.AssignBindingSlot((PopcornFX.Pond*)a, assign);
		return a;
	}

	/// <summary>
	/// Reads the binding pointer from assign and stores it through AssignBindingSlot, leaving
	/// assign unchanged.
	/// </summary>
	internal unsafe static PopcornFX.UpgradeBindingHandle* AssignBindingFromHandle(PopcornFX.UpgradeBindingHandle* a, PopcornFX.UpgradeBindingHandle* assign)
	{
		Module1.AssignBindingSlot((PopcornFX.Pond*)a, *(PopcornFX.UpgradeBindingRef**)assign);
		return a;
	}

	internal unsafe static PopcornFX.UpgradeBindingRef* LoadBindingRefTarget(PopcornFX.Pond* a)
	{
		return *(PopcornFX.UpgradeBindingRef**)a;
	}

	internal unsafe static PopcornFX.Pond* ClearBindingSlot(PopcornFX.Pond* a)
	{
		*(long*)a = 0L;
		return a;
	}

	internal unsafe static PopcornFX.UpgradeBindingRef* LoadBindingRefFromSlot(PopcornFX.Pond* a)
	{
		return *(PopcornFX.UpgradeBindingRef**)a;
	}

	internal unsafe static void NoOpHookEleven()
	{
	}

	internal unsafe static void NoOpHookTwelve()
	{
	}

	internal unsafe static void NoOpHookThirteen()
	{
	}

	internal unsafe static PopcornFX.CUpgradeTask** LoadUpgradeTaskPointer(PopcornFX.UpgradeTaskHolder* a)
	{
		return *(PopcornFX.CUpgradeTask***)a;
	}

	/// <summary>
	/// Exchanges the two state reference words only; neither reference is released.
	/// </summary>
	internal unsafe static void SwapUpgradeStateHandles(PopcornFX.Kettle* a, PopcornFX.Kettle* other)
	{
		PopcornFX.UpgradeState.UpgradeStateRef* stateRef = *(PopcornFX.UpgradeState.UpgradeStateRef**)a;
		*(PopcornFX.UpgradeState.UpgradeStateRef**)a = *(PopcornFX.UpgradeState.UpgradeStateRef**)other;
		*(PopcornFX.UpgradeState.UpgradeStateRef**)other = stateRef;
	}

	internal unsafe static void SwapBindingSlots(PopcornFX.Pond* a, PopcornFX.Pond* other)
	{
		PopcornFX.UpgradeBindingRef* anon = *(PopcornFX.UpgradeBindingRef**)a;
		*(PopcornFX.UpgradeBindingRef**)a = *(PopcornFX.UpgradeBindingRef**)other;
		*(PopcornFX.UpgradeBindingRef**)other = anon;
	}

	internal unsafe static void SwapUpgradeStateRefPointers(PopcornFX.UpgradeState.UpgradeStateRef** a, PopcornFX.UpgradeState.UpgradeStateRef** b)
	{
		PopcornFX.UpgradeState.UpgradeStateRef* stateRef = *a;
		*a = *b;
		*b = stateRef;
	}

	internal unsafe static void SwapBindingRefPointers(PopcornFX.UpgradeBindingRef** a, PopcornFX.UpgradeBindingRef** b)
	{
		PopcornFX.UpgradeBindingRef* anon = *a;
		*a = *b;
		*b = anon;
	}

	/// <summary>
	/// uint.MaxValue in __native_dllmain_reason counts as not set; any other value counts as
	/// loaded.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IsNativeLoaded()
	{
		int result;
		if (Module1.__native_dllmain_reason != uint.MaxValue)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return (byte)result != 0;
	}

	/// <summary>
	/// 1 and 0 are the Windows DllMain reason values for process attach and detach.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IsProcessAttach()
	{
		return Module1.__native_dllmain_reason == 1u;
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IsProcessDetach()
	{
		return Module1.__native_dllmain_reason == 0u;
	}
}
