/*
 * Reads and changes native containers whose first pointer-sized word holds the address of their
 * element storage. One group of methods returns that address, typed as the element kind. Another
 * group adds index times a fixed stride (1, 4, 8, 12, 16, 24 or 48 bytes) to it to reach a single
 * element. A third group grows storage through ComputeCapacity and a typed reserve call. A fourth
 * hands the block to CommitMemoryRegion and nulls the stored word. Other helpers swap or compare
 * stored pointers, release references before objects are handed back, set field ranges, resolve
 * object names for an asynchronous merge result, and bind the HHBaseObjectManager callbacks.
 */
using System;
using System.Collections.Generic;
using HHTools;
using PopcornFX;
using PopcornFX.HBO;
using PopcornFX.Mem;

internal partial class Module1
{
    /// <summary>
    /// Reads the block address from the handle's first word and, when it is not null, passes it to
    /// CommitMemoryRegion with EOrigin.Default and then stores null there. A second call on the
    /// same handle therefore finds null and does nothing, and a handle that never got storage is
    /// left untouched.
    /// </summary>
    internal static unsafe void FreeNativeBlockAndClear(NativeHandle09* handle)
    {
        void* block = *(void**)handle;
        if (block != null)
        {
            // The word is cleared only after the block has been handed over, so the handle never
            // keeps the old address once this method returns.
            CommitMemoryRegion(block, EOrigin.Default);
            *(void**)handle = null;
        }
    }

    /// <summary>
    /// Replaces whatever MinMax the field held with a new pair built from the two lists. Nothing
    /// here checks that the lists have the same length or that each min entry is at most its max
    /// entry.
    /// </summary>
    internal static void SetFloatListMinMax(HHBaseObjectField field, List<float> min, List<float> max)
    {
        field.MinMax = new HHMinMax<List<float>>(min, max);
    }

    /// <summary>
    /// Same as the float version, but for int lists. The previous MinMax of the field is replaced
    /// unconditionally.
    /// </summary>
    internal static void SetIntListMinMax(HHBaseObjectField field, List<int> min, List<int> max)
    {
        field.MinMax = new HHMinMax<List<int>>(min, max);
    }

    /// <summary>
    /// Returns the pointer exactly as given. It is neither checked for null nor dereferenced.
    /// </summary>
    internal static unsafe SixteenByteEntry* PassThroughWoPointer(SixteenByteEntry* value)
    {
        return value;
    }

    /// <summary>
    /// Same as the float version, but for uint lists.
    /// </summary>
    internal static void SetUintListMinMax(HHBaseObjectField field, List<uint> min, List<uint> max)
    {
        field.MinMax = new HHMinMax<List<uint>>(min, max);
    }

    internal static unsafe UintSource* PassThroughYzPointer(UintSource* value)
    {
        return value;
    }

    /// <summary>
    /// Exchanges only the first pointer-sized word of the two blocks, read as CBaseObject pointers.
    /// Nothing else in either block moves, and no reference is released or taken. Passing the same
    /// block twice leaves it unchanged.
    /// </summary>
    internal static unsafe void SwapNativeHandles(Sage* first, Sage* other)
    {
        CBaseObject* temp = *(CBaseObject**)first;
        *(CBaseObject**)first = *(CBaseObject**)other;
        *(CBaseObject**)other = temp;
    }

    /// <summary>
    /// The element address is base plus pos times 4. For example, pos 3 gives base + 12. There is
    /// no bounds check, so a pos beyond the filled count yields an address past the storage.
    /// </summary>
    internal static unsafe float* GetFloatElementPointer(NativeHandle16* handle, uint pos)
    {
        // Because 4UL is ulong, pos is widened before the multiply. With pos 0x40000000 the offset
        // is 0x100000000, which would have wrapped to 0 in uint arithmetic.
        return (float*)(*(byte**)handle + pos * 4UL);
    }

    /// <summary>
    /// Uses the same 4-byte stride as the float accessor, with the element typed as uint. For
    /// example, pos 5 gives base + 20.
    /// </summary>
    internal static unsafe uint* GetUintElementPointer(NativeHandle22* handle, uint pos)
    {
        return (uint*)(*(byte**)handle + pos * 4UL);
    }

    internal static unsafe void NoOpAraHandler(LinkArray* handle)
    {
    }

    /// <summary>
    /// Bool elements are one byte apart, so the offset is pos itself, widened to ulong. For
    /// example, pos 7 gives base + 7.
    /// </summary>
    internal static unsafe bool* GetBoolElementPointer(NativeHandle13* handle, uint pos)
    {
        return (bool*)(*(byte**)handle + (ulong)pos);
    }

    /// <summary>
    /// Uses a 4-byte stride typed as int. There is no check that pos is below the stored count.
    /// </summary>
    internal static unsafe int* GetIntElementPointer(NativeHandle18* handle, uint pos)
    {
        return (int*)(*(byte**)handle + pos * 4UL);
    }

    /// <summary>
    /// Uses an 8-byte stride. For example, pos 2 gives base + 16.
    /// </summary>
    internal static unsafe NativeHandle* GetEightByteElementPointer(NativeBlock127* handle, uint pos)
    {
        return (NativeHandle*)(*(byte**)handle + pos * 8UL);
    }

    /// <summary>
    /// Uses a 12-byte stride. For example, pos 2 gives base + 24, and pos 10 gives base + 120.
    /// </summary>
    internal static unsafe TwelveByteElement* GetTwelveByteElementPointer(NativeBlock129* handle, uint pos)
    {
        return (TwelveByteElement*)(*(byte**)handle + pos * 12UL);
    }

    /// <summary>
    /// Uses a 16-byte stride. For example, pos 3 gives base + 48.
    /// </summary>
    internal static unsafe SixteenByteElement* GetSixteenByteElementPointer(NativeBlock131* handle, uint pos)
    {
        return (SixteenByteElement*)(*(byte**)handle + pos * 16UL);
    }

    internal static unsafe WnHandle* GetEightByteEntryPointer(NativeBlock133* handle, uint pos)
    {
        return (WnHandle*)(*(byte**)handle + pos * 8UL);
    }

    /// <summary>
    /// Uses a 12-byte stride, with the result typed as IntSource.
    /// </summary>
    internal static unsafe IntSource* GetTwelveByteEntryPointer(NativeHandle01* handle, uint pos)
    {
        return (IntSource*)(*(byte**)handle + pos * 12UL);
    }

    internal static unsafe SixteenByteEntry* GetSixteenByteEntryPointer(NativeHandle03* handle, uint pos)
    {
        return (SixteenByteEntry*)(*(byte**)handle + pos * 16UL);
    }

    internal static unsafe EightByteItem* GetEightByteItemPointer(NativeHandle05* handle, uint pos)
    {
        return (EightByteItem*)(*(byte**)handle + pos * 8UL);
    }

    internal static unsafe TwelveByteItem* GetTwelveByteItemPointer(NativeHandle07* handle, uint pos)
    {
        return (TwelveByteItem*)(*(byte**)handle + pos * 12UL);
    }

    /// <summary>
    /// Uses a 16-byte stride, with the result typed as UintSource. It reads the same kind of handle
    /// that FreeNativeBlockAndClear clears, so it must not be used after that call has nulled the
    /// base.
    /// </summary>
    internal static unsafe UintSource* GetSixteenByteItemPointer(NativeHandle09* handle, uint pos)
    {
        return (UintSource*)(*(byte**)handle + pos * 16UL);
    }

    internal static unsafe void NoOpUintRange(uint* data, uint start, uint end)
    {
    }

    internal static unsafe void NoOpFloatRange(float* data, uint start, uint end)
    {
    }

    /// <summary>
    /// Returns the handle's first word as the float storage base. No element is read.
    /// </summary>
    internal static unsafe float* GetFloatDataPointer(Upland* handle)
    {
        return *(float**)handle;
    }

    internal static unsafe uint* GetUintDataPointer(Zephyr* handle)
    {
        return *(uint**)handle;
    }

    internal static unsafe bool* GetBoolDataPointer(Ridge* handle)
    {
        return *(bool**)handle;
    }

    internal static unsafe int* GetIntDataPointer(Willow* handle)
    {
        return *(int**)handle;
    }

    /// <summary>
    /// Returns the stored base as an array of 8-byte elements. This is the same address the
    /// matching reserve call grows.
    /// </summary>
    internal static unsafe NativeHandle* GetEightByteBasePointer(NativeHandle132* handle)
    {
        return *(NativeHandle**)handle;
    }

    internal static unsafe TwelveByteElement* GetTwelveByteBasePointer(NativeHandle134* handle)
    {
        return *(TwelveByteElement**)handle;
    }

    internal static unsafe SixteenByteElement* GetSixteenByteBasePointer(Beacon* handle)
    {
        return *(SixteenByteElement**)handle;
    }

    internal static unsafe WnHandle* GetEightByteBufferPointer(Dune* handle)
    {
        return *(WnHandle**)handle;
    }

    internal static unsafe IntSource* GetTwelveByteBufferPointer(Fjord* handle)
    {
        return *(IntSource**)handle;
    }

    internal static unsafe SixteenByteEntry* GetSixteenByteBufferPointer(Harbor* handle)
    {
        return *(SixteenByteEntry**)handle;
    }

    internal static unsafe EightByteItem* GetEightByteStoragePointer(Juniper* handle)
    {
        return *(EightByteItem**)handle;
    }

    internal static unsafe TwelveByteItem* GetTwelveByteStoragePointer(Lagoon* handle)
    {
        return *(TwelveByteItem**)handle;
    }

    internal static unsafe UintSource* GetSixteenByteStoragePointer(Nebula* handle)
    {
        return *(UintSource**)handle;
    }

    internal static unsafe void NoOpBoolRangeApr(NativeHandle13* handle, uint start, uint end)
    {
    }

    internal static unsafe void NoOpIntRangeAps(NativeHandle18* handle, uint start, uint end)
    {
    }

    internal static unsafe void NoOpUintRangeWg(NativeHandle22* handle, uint start, uint end)
    {
    }

    internal static unsafe void NoOpFloatRangeApk(NativeHandle16* handle, uint start, uint end)
    {
    }

    internal static unsafe void NoOpEightByteRangeKq(NativeBlock127* handle, uint start, uint end)
    {
    }

    internal static unsafe void NoOpTwelveByteRangeApt(NativeBlock129* handle, uint start, uint end)
    {
    }

    internal static unsafe void NoOpSixteenByteRangeApu(NativeBlock131* handle, uint start, uint end)
    {
    }

    internal static unsafe void NoOpEightByteRangeApv(NativeBlock133* handle, uint start, uint end)
    {
    }

    internal static unsafe void NoOpTwelveByteRangeApw(NativeHandle01* handle, uint start, uint end)
    {
    }

    internal static unsafe void NoOpSixteenByteRangeApx(NativeHandle03* handle, uint start, uint end)
    {
    }

    internal static unsafe void NoOpEightByteRangeApy(NativeHandle05* handle, uint start, uint end)
    {
    }

    internal static unsafe void NoOpTwelveByteRangeApz(NativeHandle07* handle, uint start, uint end)
    {
    }

    internal static unsafe void NoOpSixteenByteRangeAqa(NativeHandle09* handle, uint start, uint end)
    {
    }

    /// <summary>
    /// Performs the same pointer exchange as SwapNativeHandles, but through explicitly typed slots.
    /// If both arguments point to the same slot, its value is unchanged.
    /// </summary>
    internal static unsafe void SwapCBaseObjectPointers(CBaseObject** first, CBaseObject** second)
    {
        CBaseObject* temp = *first;
        *first = *second;
        *second = temp;
    }

    internal static unsafe void NoOpZfHandler(EightByteArray* handle)
    {
    }

    internal static unsafe void NoOpCsHandler(CsArray* handle)
    {
    }

    /// <summary>
    /// Reads the handle's first word as a CLink pointer. The link-array overloads below do the same
    /// for other container types.
    /// </summary>
    internal static unsafe CLink* GetLinkFromAoh(NativeBlock058* handle)
    {
        return *(CLink**)handle;
    }

    internal static unsafe CLink* GetLinkFromAra(LinkArray* handle)
    {
        return *(CLink**)handle;
    }

    internal static unsafe CLink* GetLinkFromArq(NativeHandle68* handle)
    {
        return *(CLink**)handle;
    }

    /// <summary>
    /// Reads the first word as a CString pointer. It does not compare or copy the string.
    /// </summary>
    internal static unsafe CString* GetStringFromArr(NativeHandle59* handle)
    {
        return *(CString**)handle;
    }

    internal static unsafe void NoOpArsHandler(BoolArray* handle)
    {
    }

    internal static unsafe void NoOpAkjHandler(IntArray* handle)
    {
    }

    internal static unsafe void NoOpArtHandler(EightByteEntryArray* handle)
    {
    }

    internal static unsafe void NoOpAruHandler(TwelveByteEntryArray* handle)
    {
    }

    internal static unsafe void NoOpArvHandler(SixteenByteEntryArray* handle)
    {
    }

    internal static unsafe void NoOpArwHandler(EightByteItemArray* handle)
    {
    }

    internal static unsafe void NoOpArxHandler(TwelveByteItemArray* handle)
    {
    }

    internal static unsafe void NoOpAryHandler(SixteenByteItemArray* handle)
    {
    }

    internal static unsafe void NoOpBoolRange(bool* data, uint start, uint end)
    {
    }

    internal static unsafe void NoOpIntRange(int* data, uint start, uint end)
    {
    }

    internal static unsafe void NoOpEightByteRange(NativeHandle* data, uint start, uint end)
    {
    }

    internal static unsafe void NoOpSixteenByteRange(SixteenByteElement* data, uint start, uint end)
    {
    }

    internal static unsafe void NoOpEightByteRangeWn(WnHandle* data, uint start, uint end)
    {
    }

    internal static unsafe void NoOpTwelveByteRangeVs(IntSource* data, uint start, uint end)
    {
    }

    internal static unsafe void NoOpSixteenByteRangeWo(SixteenByteEntry* data, uint start, uint end)
    {
    }

    internal static unsafe void NoOpEightByteRangeCn(EightByteItem* data, uint start, uint end)
    {
    }

    internal static unsafe void NoOpTwelveByteRangeVu(TwelveByteItem* data, uint start, uint end)
    {
    }

    internal static unsafe void NoOpSixteenByteRangeYz(UintSource* data, uint start, uint end)
    {
    }

    /// <summary>
    /// Links are 24 bytes apart. For example, index 2 gives base + 48. The multiply is done in
    /// ulong, as in the other accessors.
    /// </summary>
    internal static unsafe CLink* GetLinkEntryPointer(LinkArray* handle, uint index)
    {
        return (CLink*)(*(byte**)handle + index * 24UL);
    }

    /// <summary>
    /// Asks ComputeCapacity for a capacity for wishedSize and reserves that amount only when it is
    /// at least wishedSize. Otherwise it returns false without touching the buffer. For example, if
    /// ComputeCapacity(10) returned 16, ReserveBoolBuffer would receive 16; if it returned 8, the
    /// result would be false.
    /// </summary>
    internal static unsafe bool TryReserveBoolBuffer(Ridge* buffer, uint wishedSize)
    {
        uint capacity = ComputeCapacity(wishedSize);
        // This guard is what keeps the reserve call from ever receiving a capacity smaller than
        // the request. Any ComputeCapacity result below wishedSize ends in false.
        if (capacity >= wishedSize)
        {
            // The outcome of the reserve call is passed straight back, so a failed reservation
            // also shows up as false.
            return ReserveBoolBuffer(buffer, capacity);
        }
        return false;
    }

    /// <summary>
    /// Follows the same capacity-then-reserve pattern, for int storage.
    /// </summary>
    internal static unsafe bool TryReserveIntBuffer(Willow* buffer, uint wishedSize)
    {
        uint capacity = ComputeCapacity(wishedSize);
        if (capacity >= wishedSize)
        {
            return ReserveIntBuffer(buffer, capacity);
        }
        return false;
    }

    /// <summary>
    /// Follows the same pattern, for uint storage.
    /// </summary>
    internal static unsafe bool TryReserveUintBuffer(Zephyr* buffer, uint wishedSize)
    {
        uint capacity = ComputeCapacity(wishedSize);
        if (capacity >= wishedSize)
        {
            return ReserveUintBuffer(buffer, capacity);
        }
        return false;
    }

    /// <summary>
    /// Follows the same pattern, for float storage.
    /// </summary>
    internal static unsafe bool TryReserveFloatBuffer(Upland* buffer, uint wishedSize)
    {
        uint capacity = ComputeCapacity(wishedSize);
        if (capacity >= wishedSize)
        {
            return ReserveFloatBuffer(buffer, capacity);
        }
        return false;
    }

    /// <summary>
    /// Follows the same pattern, for the 8-byte element base. The capacity passed on counts
    /// elements, exactly as ComputeCapacity returned it.
    /// </summary>
    internal static unsafe bool TryReserveEightByteBase(NativeHandle132* buffer, uint wishedSize)
    {
        uint capacity = ComputeCapacity(wishedSize);
        if (capacity >= wishedSize)
        {
            return ReserveEightByteBase(buffer, capacity);
        }
        return false;
    }

    internal static unsafe bool TryReserveTwelveByteBase(NativeHandle134* buffer, uint wishedSize)
    {
        uint capacity = ComputeCapacity(wishedSize);
        if (capacity >= wishedSize)
        {
            return ReserveTwelveByteBase(buffer, capacity);
        }
        return false;
    }

    /// <summary>
    /// Follows the same pattern, for 16-byte elements.
    /// </summary>
    internal static unsafe bool TryReserveSixteenByteBase(Beacon* buffer, uint wishedSize)
    {
        uint capacity = ComputeCapacity(wishedSize);
        if (capacity >= wishedSize)
        {
            return ReserveSixteenByteBase(buffer, capacity);
        }
        return false;
    }

    internal static unsafe bool TryReserveEightByteBuffer(Dune* buffer, uint wishedSize)
    {
        uint capacity = ComputeCapacity(wishedSize);
        if (capacity >= wishedSize)
        {
            return ReserveEightByteBuffer(buffer, capacity);
        }
        return false;
    }

    /// <summary>
    /// Follows the same pattern, for the 12-byte IntSource buffer.
    /// </summary>
    internal static unsafe bool TryReserveTwelveByteBuffer(Fjord* buffer, uint wishedSize)
    {
        uint capacity = ComputeCapacity(wishedSize);
        if (capacity >= wishedSize)
        {
            return ReserveTwelveByteBuffer(buffer, capacity);
        }
        return false;
    }

    internal static unsafe bool TryReserveSixteenByteBuffer(Harbor* buffer, uint wishedSize)
    {
        uint capacity = ComputeCapacity(wishedSize);
        if (capacity >= wishedSize)
        {
            return ReserveSixteenByteBuffer(buffer, capacity);
        }
        return false;
    }

    internal static unsafe bool TryReserveEightByteStorage(Juniper* buffer, uint wishedSize)
    {
        uint capacity = ComputeCapacity(wishedSize);
        if (capacity >= wishedSize)
        {
            return ReserveEightByteStorage(buffer, capacity);
        }
        return false;
    }

    internal static unsafe bool TryReserveTwelveByteStorage(Lagoon* buffer, uint wishedSize)
    {
        uint capacity = ComputeCapacity(wishedSize);
        if (capacity >= wishedSize)
        {
            return ReserveTwelveByteStorage(buffer, capacity);
        }
        return false;
    }

    /// <summary>
    /// Follows the same pattern, for 16-byte UintSource storage. The buffer is only touched when
    /// the capacity check passes.
    /// </summary>
    internal static unsafe bool TryReserveSixteenByteStorage(Nebula* buffer, uint wishedSize)
    {
        uint capacity = ComputeCapacity(wishedSize);
        if (capacity >= wishedSize)
        {
            return ReserveSixteenByteStorage(buffer, capacity);
        }
        return false;
    }

    /// <summary>
    /// This and the getters that follow each return the first word under a different handle or
    /// element type. None of them check for null.
    /// </summary>
    internal static unsafe float* GetFloatDataPointerZe(Valley* handle)
    {
        return *(float**)handle;
    }

    internal static unsafe float* GetFloatDataPointerHa(FloatArray* handle)
    {
        return *(float**)handle;
    }

    internal static unsafe TwelveByteElement* GetTwelveByteDataPointerPd(TwelveByteElementArray* handle)
    {
        return *(TwelveByteElement**)handle;
    }

    internal static unsafe SixteenByteElement* GetSixteenByteDataPointerGk(SixteenByteElementArray* handle)
    {
        return *(SixteenByteElement**)handle;
    }

    internal static unsafe NativeHandle* GetEightByteDataPointerZf(EightByteArray* handle)
    {
        return *(NativeHandle**)handle;
    }

    internal static unsafe uint* GetUintDataPointerCs(CsArray* handle)
    {
        return *(uint**)handle;
    }

    internal static unsafe float* GetFloatDataPointerApk(NativeHandle16* handle)
    {
        return *(float**)handle;
    }

    internal static unsafe uint* GetUintDataPointerWg(NativeHandle22* handle)
    {
        return *(uint**)handle;
    }

    internal static unsafe bool* GetBoolDataPointerApr(NativeHandle13* handle)
    {
        return *(bool**)handle;
    }

    internal static unsafe int* GetIntDataPointerAps(NativeHandle18* handle)
    {
        return *(int**)handle;
    }

    internal static unsafe NativeHandle* GetEightByteDataPointerKq(NativeBlock127* handle)
    {
        return *(NativeHandle**)handle;
    }

    internal static unsafe TwelveByteElement* GetTwelveByteDataPointerApt(NativeBlock129* handle)
    {
        return *(TwelveByteElement**)handle;
    }

    internal static unsafe SixteenByteElement* GetSixteenByteDataPointerApu(NativeBlock131* handle)
    {
        return *(SixteenByteElement**)handle;
    }

    internal static unsafe WnHandle* GetEightByteDataPointerApv(NativeBlock133* handle)
    {
        return *(WnHandle**)handle;
    }

    internal static unsafe IntSource* GetTwelveByteDataPointerApw(NativeHandle01* handle)
    {
        return *(IntSource**)handle;
    }

    internal static unsafe SixteenByteEntry* GetSixteenByteDataPointerApx(NativeHandle03* handle)
    {
        return *(SixteenByteEntry**)handle;
    }

    internal static unsafe EightByteItem* GetEightByteDataPointerApy(NativeHandle05* handle)
    {
        return *(EightByteItem**)handle;
    }

    internal static unsafe TwelveByteItem* GetTwelveByteDataPointerApz(NativeHandle07* handle)
    {
        return *(TwelveByteItem**)handle;
    }

    internal static unsafe UintSource* GetSixteenByteDataPointerAqa(NativeHandle09* handle)
    {
        return *(UintSource**)handle;
    }

    internal static unsafe bool* GetBoolDataPointerAsj(Summit* handle)
    {
        return *(bool**)handle;
    }

    internal static unsafe bool* GetBoolDataPointerArs(BoolArray* handle)
    {
        return *(bool**)handle;
    }

    internal static unsafe int* GetIntDataPointerAsk(Xenon* handle)
    {
        return *(int**)handle;
    }

    internal static unsafe int* GetIntDataPointerAkj(IntArray* handle)
    {
        return *(int**)handle;
    }

    internal static unsafe uint* GetUintDataPointerAsl(Ashen* handle)
    {
        return *(uint**)handle;
    }

    internal static unsafe NativeHandle* GetEightByteDataPointerAsm(NativeHandle133* handle)
    {
        return *(NativeHandle**)handle;
    }

    internal static unsafe TwelveByteElement* GetTwelveByteDataPointerAsn(Anchor* handle)
    {
        return *(TwelveByteElement**)handle;
    }

    /// <summary>
    /// Despite its name, this reads the first word as a SixteenByteElement pointer. Callers
    /// indexing the result step by that type's size.
    /// </summary>
    internal static unsafe SixteenByteElement* GetEightByteDataPointerQj(Cinder* handle)
    {
        return *(SixteenByteElement**)handle;
    }

    internal static unsafe WnHandle* GetEightByteDataPointerAso(Ember* handle)
    {
        return *(WnHandle**)handle;
    }

    internal static unsafe WnHandle* GetEightByteDataPointerArt(EightByteEntryArray* handle)
    {
        return *(WnHandle**)handle;
    }

    internal static unsafe IntSource* GetTwelveByteDataPointerAsp(Glacier* handle)
    {
        return *(IntSource**)handle;
    }

    internal static unsafe IntSource* GetTwelveByteDataPointerAru(TwelveByteEntryArray* handle)
    {
        return *(IntSource**)handle;
    }

    internal static unsafe SixteenByteEntry* GetSixteenByteDataPointerAsq(Isle* handle)
    {
        return *(SixteenByteEntry**)handle;
    }

    internal static unsafe SixteenByteEntry* GetSixteenByteDataPointerArv(SixteenByteEntryArray* handle)
    {
        return *(SixteenByteEntry**)handle;
    }

    internal static unsafe EightByteItem* GetEightByteDataPointerAsr(Kestrel* handle)
    {
        return *(EightByteItem**)handle;
    }

    internal static unsafe EightByteItem* GetEightByteDataPointerArw(EightByteItemArray* handle)
    {
        return *(EightByteItem**)handle;
    }

    internal static unsafe TwelveByteItem* GetTwelveByteDataPointerAss(Meadow* handle)
    {
        return *(TwelveByteItem**)handle;
    }

    internal static unsafe TwelveByteItem* GetTwelveByteDataPointerArx(TwelveByteItemArray* handle)
    {
        return *(TwelveByteItem**)handle;
    }

    internal static unsafe UintSource* GetSixteenByteDataPointerAst(Orchard* handle)
    {
        return *(UintSource**)handle;
    }

    internal static unsafe UintSource* GetSixteenByteDataPointerAry(SixteenByteItemArray* handle)
    {
        return *(UintSource**)handle;
    }

    /// <summary>
    /// Uses a 4-byte float stride over a FloatArray. For example, index 4 gives base + 16.
    /// </summary>
    internal static unsafe float* GetFloatIndexPointer(FloatArray* handle, uint index)
    {
        return (float*)(*(byte**)handle + index * 4UL);
    }

    internal static unsafe SixteenByteElement* GetSixteenByteIndexPointer(SixteenByteElementArray* handle, uint index)
    {
        return (SixteenByteElement*)(*(byte**)handle + index * 16UL);
    }

    internal static unsafe NativeHandle* GetEightByteIndexPointer(EightByteArray* handle, uint index)
    {
        return (NativeHandle*)(*(byte**)handle + index * 8UL);
    }

    /// <summary>
    /// Bool entries are one byte apart, so index is added directly after widening.
    /// </summary>
    internal static unsafe bool* GetBoolIndexPointer(BoolArray* handle, uint index)
    {
        return (bool*)(*(byte**)handle + (ulong)index);
    }

    internal static unsafe int* GetIntIndexPointer(IntArray* handle, uint index)
    {
        return (int*)(*(byte**)handle + index * 4UL);
    }

    internal static unsafe WnHandle* GetEightByteIndexPointerArt(EightByteEntryArray* handle, uint index)
    {
        return (WnHandle*)(*(byte**)handle + index * 8UL);
    }

    /// <summary>
    /// Uses a 12-byte stride. For example, index 3 gives base + 36.
    /// </summary>
    internal static unsafe IntSource* GetTwelveByteIndexPointerAru(TwelveByteEntryArray* handle, uint index)
    {
        return (IntSource*)(*(byte**)handle + index * 12UL);
    }

    internal static unsafe SixteenByteEntry* GetSixteenByteIndexPointerArv(SixteenByteEntryArray* handle, uint index)
    {
        return (SixteenByteEntry*)(*(byte**)handle + index * 16UL);
    }

    internal static unsafe EightByteItem* GetEightByteIndexPointerArw(EightByteItemArray* handle, uint index)
    {
        return (EightByteItem*)(*(byte**)handle + index * 8UL);
    }

    internal static unsafe TwelveByteItem* GetTwelveByteIndexPointerArx(TwelveByteItemArray* handle, uint index)
    {
        return (TwelveByteItem*)(*(byte**)handle + index * 12UL);
    }

    /// <summary>
    /// Uses a 16-byte stride typed as UintSource. For example, index 1 gives base + 16.
    /// </summary>
    internal static unsafe UintSource* GetSixteenByteIndexPointerAry(SixteenByteItemArray* handle, uint index)
    {
        return (UintSource*)(*(byte**)handle + index * 16UL);
    }

    /// <summary>
    /// The comparison is done entirely by AreStringsEqual on the two pointers. This method adds
    /// nothing around that call.
    /// </summary>
    internal static unsafe bool AreCStringsEqual(CString* first, CString* other)
    {
        return AreStringsEqual(first, other);
    }

    /// <summary>
    /// Hands the same address to ReleaseAuxNative, reinterpreted as NativeBlock110. That method
    /// therefore treats the list's memory as that block type.
    /// </summary>
    internal static unsafe void ReleaseAutHandle(AtlasSourceList* handle)
    {
        ReleaseAuxNative((NativeBlock110*)handle);
    }

    /// <summary>
    /// Looks up each name in order through the BaseObjects indexer. The resulting list keeps input
    /// order and keeps any repeated name as repeated entries.
    /// </summary>
    internal static void ResolveBaseObjectsByName(List<string> lstObjRawName, AsyncBaseObjectMergeFileResult result)
    {
        List<HHBaseObject> objects = new List<HHBaseObject>();
        for (int i = 0; i < lstObjRawName.Count; i++)
        {
            objects.Add(HHBaseObjectManager.BaseObjects[lstObjRawName[i]]);
        }
        // ObjectList is assigned before OnComplete, so the completion sees the full list. An empty
        // name list yields an empty list and still completes.
        result.ObjectList = objects;
        result.OnComplete();
    }

    /// <summary>
    /// Uses an 8-byte stride over AtlasSource entries. For example, pos 3 gives base + 24. The next
    /// method computes the identical address.
    /// </summary>
    internal static unsafe AtlasSource* GetEightByteAuxPointer(NativeBlock110* handle, uint pos)
    {
        return (AtlasSource*)(*(byte**)handle + pos * 8UL);
    }

    internal static unsafe AtlasSource* GetEightByteAuxElementPointer(NativeBlock110* handle, uint pos)
    {
        return (AtlasSource*)(*(byte**)handle + pos * 8UL);
    }

    /// <summary>
    /// Entries are 48 bytes apart. For example, pos 3 gives base + 144.
    /// </summary>
    internal static unsafe CUnknownClass* GetFortyEightByteUnknownPointer(NativeBlock060* handle, uint pos)
    {
        return (CUnknownClass*)(*(byte**)handle + pos * 48UL);
    }

    internal static unsafe CBaseObjectFile* GetBaseObjectFileDataPointer(Umber* handle)
    {
        return *(CBaseObjectFile**)handle;
    }

    internal static unsafe void NoOpAvbHandler(AtlasSourceArray* handle)
    {
    }

    internal static unsafe AtlasSource* GetFuDataPointerAvc(NativeHandle115* handle)
    {
        return *(AtlasSource**)handle;
    }

    internal static unsafe AtlasSource* GetFuDataPointerAvcAlt(NativeHandle115* handle)
    {
        return *(AtlasSource**)handle;
    }

    internal static unsafe CUnknownClass* GetUnknownClassDataPointer(NativeHandle69* handle)
    {
        return *(CUnknownClass**)handle;
    }

    /// <summary>
    /// Performs the same read, hand-over and null-out sequence as FreeNativeBlockAndClear, so
    /// repeated calls are harmless.
    /// </summary>
    internal static unsafe void ReleaseAvcNative(NativeHandle115* handle)
    {
        void* block = *(void**)handle;
        if (block != null)
        {
            CommitMemoryRegion(block, EOrigin.Default);
            *(void**)handle = null;
        }
    }

    /// <summary>
    /// A null pointer is ignored. Otherwise the reference is released first, and only then is the
    /// object's memory given to CommitMemoryRegion with EOrigin.ObjectDelete. This order means the
    /// release runs while the object is still owned by the caller.
    /// </summary>
    internal static unsafe void DestroyFuObject(AtlasSource* ptr)
    {
        if (ptr != null)
        {
            ReleaseReference((Sage*)ptr);
            CommitMemoryRegion(ptr, EOrigin.ObjectDelete);
        }
    }

    internal static void RegisterNoOpStepOne()
    {
    }

    internal static void RegisterNoOpStepTwo()
    {
    }

    internal static void RegisterNoOpStepThree()
    {
    }

    /// <summary>
    /// Passes the stored base and the range to EraseAtlasSources. ClearAuxSingle calls it with
    /// index and index + 1, so end is exclusive. For example, start 2 and end 5 covers entries 2, 3
    /// and 4.
    /// </summary>
    internal static unsafe void ClearAuxRange(NativeBlock110* handle, uint start, uint end)
    {
        EraseAtlasSources(*(AtlasSource**)handle, start, end);
    }

    /// <summary>
    /// Keeps only the low 32 bits. For example, 0x100000005 becomes 5, and in the default unchecked
    /// context -1 becomes 4294967295.
    /// </summary>
    internal static unsafe uint ReadUintFromLong(long* value)
    {
        return (uint)(*value);
    }

    /// <summary>
    /// Only releases the reference. Unlike DestroyFuObject, it does not check for null and does not
    /// hand the memory back.
    /// </summary>
    internal static unsafe void DisposeFuObject(AtlasSource* ptr)
    {
        ReleaseReference((Sage*)ptr);
    }

    /// <summary>
    /// The reference is always released. DeleteNative runs only when bit 0 of flags is set, so
    /// flags 3 deletes and flags 2 does not. The same address is returned in both cases.
    /// </summary>
    internal static unsafe void* DeleteFuObjectAndReturn(AtlasSource* obj, uint flags)
    {
        ReleaseReference((Sage*)obj);
        if ((flags & 1u) != 0u)
        {
            DeleteNative(obj);
        }
        return obj;
    }

    internal static unsafe AtlasSource* GetFuDataPointerAux(NativeBlock110* handle)
    {
        return *(AtlasSource**)handle;
    }

    internal static unsafe AtlasSource* GetFuDataPointerAvb(AtlasSourceArray* handle)
    {
        return *(AtlasSource**)handle;
    }

    /// <summary>
    /// Uses an 8-byte stride over an AtlasSourceArray. For example, index 5 gives base + 40.
    /// </summary>
    internal static unsafe AtlasSource* GetFuElementPointerAvb(AtlasSourceArray* handle, uint index)
    {
        return (AtlasSource*)(*(byte**)handle + index * 8UL);
    }

    internal static unsafe void DisposeFuObjectBase(AtlasSource* obj)
    {
        ReleaseReference((Sage*)obj);
    }

    /// <summary>
    /// Treats a nonzero size from GetObjectFileSize as proof of a file. A file of size 0 therefore
    /// counts as having none.
    /// </summary>
    internal static unsafe bool HasBaseObjectFileHandle(CBaseObjectFile* file)
    {
        return GetObjectFileSize(file) != 0u;
    }

    internal static unsafe void DisposeCFieldObject(CField* field)
    {
        ReleaseReference((Sage*)field);
    }

    /// <summary>
    /// Forwards the container, reinterpreted as NativeBlock093, to ReleaseHandlerEntries.
    /// </summary>
    internal static unsafe void DisposeAvrObject(HandlerEntryContainer* container)
    {
        ReleaseHandlerEntries((NativeBlock093*)container);
    }

    /// <summary>
    /// Forwards the container, reinterpreted as NativeBlock021, to ReleaseAwhNative. That call
    /// hands back and nulls the block's first word.
    /// </summary>
    internal static unsafe void DisposeAvsObject(BlockContainer* container)
    {
        ReleaseAwhNative((NativeBlock021*)container);
    }

    /// <summary>
    /// Binds every manager hook to a static method of this class on the shared instance. Each
    /// assignment replaces any earlier delegate. Calling this twice just rebinds the same methods,
    /// and until it runs the properties keep their previous values.
    /// </summary>
    internal static void RegisterBaseObjectManagerCallbacks()
    {
        HHBaseObjectManager manager = HHBaseObjectManager.Instance;
        manager.ConvertToString = new Func<List<HHBaseObject>, string>(ConvertObjectsToString);
        manager.ConvertObjectToHumanReadableTemplate = new Func<List<HHBaseObject>, string>(ConvertObjectsToHumanReadableTemplate);
        manager.ReferencingObjects = new Func<HHBaseObject, List<HHBaseObject>>(GetReferencingObjects);
        manager.ReferencedObjects = new Func<HHBaseObject, List<HHBaseObject>>(GetReferencedObjects);
        manager.GetInternalConnectedObjects = new Func<HHBaseObject, List<HHBaseObject>>(GetInternalConnectedObjects);
        manager.GetConnectedObjects = new Func<HHBaseObject, List<HHBaseObject>>(GetConnectedObjects);
        manager.FileModified = new Func<HHBaseObjectFile, bool>(IsFileModified);
        manager.BaseObjectFileAndCreateIFN = new Action<string, bool, AsyncBaseObjectFileResult>(LoadBaseObjectFileAndCreateIfNeeded);
        manager.UnloadFile = new Func<string, bool>(UnloadFile);
        manager.FindFilePackPath = new Func<string, string>(FindFilePackPath);
        manager.BaseObjectAndCreateIFN = new Action<string, AsyncBaseObjectResult>(LoadBaseObjectAndCreateIfNeeded);
        manager.ListFiles = new Func<List<HHBaseObjectFile>>(ListFiles);
        manager.FieldCanBePluggedInto = new Func<HHBaseObjectField, HHBaseObjectField, bool>(FieldCanBePluggedInto);
        manager.FieldCanBePluggedIntoObject = new Func<HHBaseObjectField, HHBaseObject, bool>(FieldCanBePluggedIntoObject);
        manager.GetBaseObjectFieldsPuggableWithObject = new Func<List<HHBaseObjectField>, HHBaseObject, List<HHBaseObjectField>>(GetFieldsPluggableWithObject);
        manager.GetBaseObjectFieldsPuggableWith = new Func<List<HHBaseObjectField>, HHBaseObjectField, List<HHBaseObjectField>>(GetFieldsPluggableWithField);
        manager.GetBaseObjectsPuggableWith = new Func<List<HHBaseObject>, HHBaseObjectField, List<HHBaseObject>>(GetObjectsPluggableWithField);
        manager.GetHandlerList = new Func<bool>(GetHandlerList);
    }

    /// <summary>
    /// Compares the pointers stored in the two blocks, not the block addresses. Two distinct blocks
    /// holding the same object, or both holding null, compare equal.
    /// </summary>
    internal static unsafe bool IsSameFvPointer(Sage* first, Sage* ptr)
    {
        return *(void**)ptr == *(void**)first;
    }

    internal static unsafe CBaseObject* GetCBaseObjectFromFv(Sage* handle)
    {
        return *(CBaseObject**)handle;
    }

    /// <summary>
    /// Reads the CBaseObjectFile pointer held in assign and gives it to AssignObjectFile on target.
    /// It returns target, the way an assignment yields its left side. Passing the same ref for both
    /// hands the target its own file.
    /// </summary>
    internal static unsafe ObjectFileRef* AssignFxValue(ObjectFileRef* target, ObjectFileRef* assign)
    {
        AssignObjectFile((Umber*)target, *(CBaseObjectFile**)assign);
        return target;
    }

    /// <summary>
    /// Handler entries are 16 bytes apart. For example, pos 2 gives base + 32.
    /// </summary>
    internal static unsafe HandlerEntry* GetAvwElementPointer(NativeBlock093* handle, uint pos)
    {
        return (HandlerEntry*)(*(byte**)handle + pos * 16UL);
    }

    /// <summary>
    /// Handler slots are also 16 bytes apart, read from a different block type.
    /// </summary>
    internal static unsafe HandlerSlot* GetAvzElementPointer(NativeBlock096* handle, uint pos)
    {
        return (HandlerSlot*)(*(byte**)handle + pos * 16UL);
    }

    /// <summary>
    /// Reinterprets the slot address as a CHandler pointer array. It neither copies nor reads
    /// anything.
    /// </summary>
    internal static unsafe CHandler** CastToCHandlerArray(HandlerSlot* slot)
    {
        return (CHandler**)slot;
    }

    internal static unsafe HandlerEntry* GetAvwDataPointer(NativeHandle99* handle)
    {
        return *(HandlerEntry**)handle;
    }

    internal static unsafe HandlerSlot* GetAvzDataPointer(NativeHandle102* handle)
    {
        return *(HandlerSlot**)handle;
    }

    /// <summary>
    /// Clears exactly one entry by passing the half-open range index to index + 1. With index
    /// uint.MaxValue, the end wraps to 0 in the default unchecked context.
    /// </summary>
    internal static unsafe void ClearAuxSingle(NativeBlock110* handle, uint index)
    {
        ClearAuxRange(handle, index, index + 1u);
    }

    /// <summary>
    /// Performs the same read, hand-over and null-out sequence as FreeNativeBlockAndClear, for
    /// handler-entry storage.
    /// </summary>
    internal static unsafe void ReleaseAwfNative(NativeHandle99* handle)
    {
        void* block = *(void**)handle;
        if (block != null)
        {
            CommitMemoryRegion(block, EOrigin.Default);
            *(void**)handle = null;
        }
    }

    internal static unsafe void ReleaseAwgNative(NativeHandle102* handle)
    {
        void* block = *(void**)handle;
        if (block != null)
        {
            CommitMemoryRegion(block, EOrigin.Default);
            *(void**)handle = null;
        }
    }

    /// <summary>
    /// A null pointer is ignored. Otherwise the slots are released before the holder itself goes to
    /// CommitMemoryRegion with EOrigin.ObjectDelete.
    /// </summary>
    internal static unsafe void DestroyAvxObject(HandlerSlotHolder* ptr)
    {
        if (ptr != null)
        {
            ReleaseHandlerSlots((NativeBlock096*)ptr);
            CommitMemoryRegion(ptr, EOrigin.ObjectDelete);
        }
    }

    /// <summary>
    /// A null pointer is ignored. Otherwise the object file reference is released first and the
    /// ref's memory is handed over afterwards.
    /// </summary>
    internal static unsafe void DestroyFxObject(ObjectFileRef* ptr)
    {
        if (ptr != null)
        {
            ReleaseObjectFile((Umber*)ptr);
            CommitMemoryRegion(ptr, EOrigin.ObjectDelete);
        }
    }

    internal static unsafe void ReleaseAwjNative(NativeHandle30* handle)
    {
        void* block = *(void**)handle;
        if (block != null)
        {
            CommitMemoryRegion(block, EOrigin.Default);
            *(void**)handle = null;
        }
    }

    /// <summary>
    /// This is the target of DisposeAvsObject. The block address is cleared after hand-over, so
    /// disposing twice does nothing the second time.
    /// </summary>
    internal static unsafe void ReleaseAwhNative(NativeBlock021* handle)
    {
        void* block = *(void**)handle;
        if (block != null)
        {
            CommitMemoryRegion(block, EOrigin.Default);
            *(void**)handle = null;
        }
    }

    internal static void RegisterNoOpStepFour()
    {
    }

    internal static void RegisterNoOpStepFive()
    {
    }

    internal static void RegisterNoOpStepSix()
    {
    }

    /// <summary>
    /// Exchanges only the stored CBaseObjectFile pointers. No release or assign call is made, so
    /// ownership of each file moves with its pointer.
    /// </summary>
    internal static unsafe void SwapCBaseObjectFilePointers(Umber* first, Umber* other)
    {
        CBaseObjectFile* temp = *(CBaseObjectFile**)first;
        *(CBaseObjectFile**)first = *(CBaseObjectFile**)other;
        *(CBaseObjectFile**)other = temp;
    }

    /// <summary>
    /// The storage here is an array of object pointers, so the result is a pointer to the first
    /// CBaseObject pointer.
    /// </summary>
    internal static unsafe CBaseObject** GetCBaseObjectDataPointer(NativeHandle30* handle)
    {
        return *(CBaseObject***)handle;
    }

    /// <summary>
    /// Follows the same capacity-then-reserve pattern as the typed buffers. It yields false
    /// whenever ComputeCapacity returns less than requested.
    /// </summary>
    internal static unsafe bool TryReserveAvcBuffer(NativeHandle115* buffer, uint wishedSize)
    {
        uint capacity = ComputeCapacity(wishedSize);
        if (capacity >= wishedSize)
        {
            return ReserveAtlasSourceBuffer(buffer, capacity);
        }
        return false;
    }

    /// <summary>
    /// Passes the stored handler-entry base and the half-open range to EraseHandlerEntries.
    /// </summary>
    internal static unsafe void ClearAvvRange(NativeBlock093* handle, uint start, uint end)
    {
        EraseHandlerEntries(*(HandlerEntry**)handle, start, end);
    }

    /// <summary>
    /// Follows the same capacity guard, ahead of ReserveHandlerSlotBuffer.
    /// </summary>
    internal static unsafe bool TryReserveAwgBuffer(NativeHandle102* buffer, uint wishedSize)
    {
        uint capacity = ComputeCapacity(wishedSize);
        if (capacity >= wishedSize)
        {
            return ReserveHandlerSlotBuffer(buffer, capacity);
        }
        return false;
    }

    /// <summary>
    /// Passes the stored handler-slot base and the range to EraseHandlerSlots.
    /// </summary>
    internal static unsafe void ClearAvyRange(NativeBlock096* handle, uint start, uint end)
    {
        EraseHandlerSlots(*(HandlerSlot**)handle, start, end);
    }

    /// <summary>
    /// Releases the slots but leaves the holder's own memory alone. This is unlike
    /// DestroyAvxObject, and there is no null check here.
    /// </summary>
    internal static unsafe void DisposeAvxHandle(HandlerSlotHolder* ptr)
    {
        ReleaseHandlerSlots((NativeBlock096*)ptr);
    }

    /// <summary>
    /// Releases the object file reference only. The ref's memory is not handed back here.
    /// </summary>
    internal static unsafe void DisposeFxHandle(ObjectFileRef* ptr)
    {
        ReleaseObjectFile((Umber*)ptr);
    }

    /// <summary>
    /// Follows the same capacity guard, ahead of ReserveObjectPointerBuffer, for the pointer array
    /// that GetCBaseObjectDataPointer reads.
    /// </summary>
    internal static unsafe bool TryReserveAwjBuffer(NativeHandle30* buffer, uint wishedSize)
    {
        uint capacity = ComputeCapacity(wishedSize);
        if (capacity >= wishedSize)
        {
            return ReserveObjectPointerBuffer(buffer, capacity);
        }
        return false;
    }

    internal static unsafe void NoOpAwhRange(NativeBlock021* handle, uint start, uint end)
    {
    }
}
