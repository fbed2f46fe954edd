/*
 * Static helpers let managed code work with native engine objects through raw pointers. Handle
 * accessors read the pointer stored in a handle's first eight bytes, and element accessors add an
 * index times a fixed stride to that base. Packed-count helpers keep a flag in bit 31 and a count
 * in the low 31 bits of one int. The typed allocators reject any count whose byte size would
 * overflow before they call AllocateMemory. The editor lifecycle functions share the static
 * g_StandardEditor pointer, and OnEditorEvent forwards native editor events to the UI thread while
 * advancing g_EditorEventCounter.
 */
using System;
using System.Collections.Generic;

using HBO = PopcornFX.HBO;

internal partial class Module1 {
    /// <summary>
    /// Copies the first 8 bytes of other into self's ledge through AssignLedge, then returns self
    /// so assignments can be chained.
    /// </summary>
    internal static unsafe PopcornFX.CString* AssignCStringHash(PopcornFX.CString* self, PopcornFX.CString* other) {
      AssignLedge((PopcornFX.Ledge*)self, *(long*)other);
      return self;
    }

    /// <summary>
    /// Copies only the first 4 bytes, the id value, from other into self and returns self.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe PopcornFX.CStringId* AssignStringId(PopcornFX.CStringId* self, PopcornFX.CStringId* other) { *(int*)self = *(int*)other; return self; }

    /// <summary>
    /// Destroys the holder by reinterpreting its address as the NativeBlock083 it wraps and handing
    /// that to DestroyGq.
    /// </summary>
    internal static unsafe void DestroyBu(PopcornFX.LayoutHolder* self) { DestroyGq((PopcornFX.NativeBlock083*)self); }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AreMaterialParamDictionariesEqual(PopcornFX.CMaterialParameterDictionnary* self, PopcornFX.CMaterialParameterDictionnary* other) {
      return true;
    }

    internal static unsafe void ReleaseCl(PopcornFX.IoHolder* self) { ReleaseIo((PopcornFX.IoBlock*)self); }

    /// <summary>
    /// Assigns by reinterpreting both holders as IoBlock and delegating to AssignIo on the same
    /// addresses, then returns self for chaining.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe PopcornFX.IoHolder* AssignCl(PopcornFX.IoHolder* self, PopcornFX.IoHolder* other) { AssignIo((PopcornFX.IoBlock*)self, (PopcornFX.IoBlock*)other); return self; }

    /// <summary>
    /// Both exception pointers are passed as untyped addresses to __ExceptionPtrCopy, which does
    /// the actual copy; self is returned for chaining.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.exception_ptr* AssignExceptionPtr(std.exception_ptr* self, std.exception_ptr* _Rhs) {
      __ExceptionPtrCopy((void*)self, (void*)_Rhs);
      return self;
    }

    /// <summary>
    /// Placement form: no memory is obtained. The caller-supplied address comes back unchanged and
    /// size is ignored, so the storage stays owned by the caller.
    /// </summary>
    internal static unsafe void* PlacementAllocate(ulong size, void* _Where) { return _Where; }

    /// <summary>
    /// Two-argument placement counterpart, called by the Construct*Copy helpers when construction
    /// does not finish; it releases nothing because placement storage belongs to the caller.
    /// </summary>
    internal static unsafe void delete(void* memory, void* place) {}

    /// <summary>
    /// Links the iterator to its container by copying the container's first 8 bytes into the
    /// iterator's first field. A null parent leaves the iterator unchanged.
    /// </summary>
    internal static unsafe void AttachIteratorToContainer(std._Iterator_base12* self, std._Container_base12* _Parent) {
      if (_Parent != null)
      {
        *(long*)self = *(long*)_Parent;
      }
    }

    /// <summary>
    /// The empty state carries no data, so assignment has nothing to copy and only returns self.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.EmptyState* AssignEs(std.EmptyState* self, std.EmptyState* other) { return self; }

    /// <summary>
    /// These three context callbacks have empty bodies, so entry, field and file change
    /// notifications routed here are ignored.
    /// </summary>
    internal static unsafe void OnContextEntryChanged(HBO.CContextCallbacks* self, HBO.CContext* context, sbyte* oldEntry, sbyte* newEntry, PopcornFX.CBaseObject* @object, HBO.EContextAction action) {}

    internal static unsafe void OnContextFieldChanged(HBO.CContextCallbacks* self, PopcornFX.CBaseObject* @object, uint fieldId) {}

    internal static unsafe void OnContextFileChanged(HBO.CContextCallbacks* self, PopcornFX.CBaseObjectFile* @file) {}

    /// <summary>
    /// Turns a native editor event into a queued UI-thread call. The three null-terminated native
    /// strings become managed strings and are packed with msgID and the current counter into a
    /// five-element argument array.
    /// </summary>
    internal static unsafe void OnEditorEvent(HHBridge.CEdEventCallbacks* self, sbyte* editorName, uint msgID, sbyte* nodePath, sbyte* msg) {
			object[] objArray = new object[5];
			string managedString = new string(editorName);
			objArray[0] = managedString;
			objArray[1] = msgID;
			string nodePathString = new string(nodePath);
			objArray[2] = nodePathString;
			string msgString = new string(msg);
			objArray[3] = msgString;
			// The counter is captured before any increment. For example, a counter of 4 with msgID
			// 1 sends 4 and leaves 5 for the next event.
			objArray[4] = g_EditorEventCounter;
			var dispatcher = HHTools.DispatcherHelper.UIThread;
			// BeginInvoke queues the call without waiting, so the native caller returns at once.
			// The array order must match the Action<string, uint, string, string, uint> signature
			// of SendEvent.
			dispatcher.BeginInvoke(new Action<string, uint, string, string, uint>(dispatcher.SendEvent), objArray);
			// Only message id 1 advances the counter; events with any other id reuse the current
			// value.
			if (msgID == 1)
				g_EditorEventCounter = g_EditorEventCounter + 1U;
		}

    /// <summary>
    /// Maps the tool's surface combine mode one to one onto the collider combine mode.
    /// </summary>
    internal static PopcornFX.Colliders.ECombineMode ConvertSurfaceCombine(HHTools.ESurfaceCombine mode) {
      switch (mode)
      {
        case HHTools.ESurfaceCombine.E_TemporalMin:
          return PopcornFX.Colliders.ECombineMode.Combine_Min;
        case HHTools.ESurfaceCombine.E_TemporalMax:
          return PopcornFX.Colliders.ECombineMode.Combine_Max;
        case HHTools.ESurfaceCombine.E_TemporalMinMax:
          return PopcornFX.Colliders.ECombineMode.Combine_MinMax;
        case HHTools.ESurfaceCombine.E_Evolutive:
          return PopcornFX.Colliders.ECombineMode.Combine_Evolutive;
      }
      // Any value not matched above falls back to Combine_Min, the same result as E_TemporalMin.
      return PopcornFX.Colliders.ECombineMode.Combine_Min;
    }

    /// <summary>
    /// Builds the standard editor in a fixed 200-byte block and stores it in g_StandardEditor_Base.
    /// Returns true only when an editor exists and IsEditorReady reports it ready.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal unsafe static bool InitializeStandardEditor() {
      CNedStandardEditor* editor;
      // When AllocateMemory returns null, editor becomes null, CloneEditor is skipped and the
      // function returns false.
      CNedStandardEditor* memory = (CNedStandardEditor*)AllocateMemory(200UL);
      bool constructed = false;
      try
      {
        editor = memory != null ? CloneEditor(memory) : null;
        constructed = true;
      }
      finally
      {
        // constructed stays false only if CloneEditor throws. The block is then freed before the
        // exception propagates, so a failed construction does not leak the 200 bytes.
        if (!constructed)
          delete((void*)memory);
      }
      g_StandardEditor_Base = editor;
      return editor != null && IsEditorReady(editor);
    }

    /// <summary>
    /// Does nothing when no standard editor exists; otherwise it refreshes the editor.
    /// </summary>
    internal unsafe static void StopStandardEditor() {
      if (g_StandardEditor == null)
        return;
      RefreshEditor(g_StandardEditor);
    }

    /// <summary>
    /// Does nothing when no standard editor exists; otherwise it hides the editor.
    /// </summary>
    internal unsafe static void ReleaseStandardEditorResources() {
      if (g_StandardEditor == null)
        return;
      HideEditor(g_StandardEditor);
    }

    internal unsafe static void ShutdownApplication() {
      TerminateProcess(GetCurrentProcess(), 0U);
      HHTools.Utils.ModulesManager.Shutdown();
      StartApplication(g_App);
      if (g_StandardEditor == null)
        return;
      ShowEditor(g_StandardEditor);
      // The pointer is saved before DisposeEditor runs so the same block can still be freed after
      // the editor's state has been torn down.
      CNedStandardEditor* standardEditor = g_StandardEditor;
      if (g_StandardEditor == null)
        return;
      DisposeEditor(g_StandardEditor);
      delete(standardEditor);
    }

    /// <summary>
    /// Destructor-style release. The editor state is always disposed, and bit 0 of flags decides
    /// whether the memory is freed too: flags 1 frees it, while flags 0 keeps the storage for a
    /// caller that owns it. Returns self either way.
    /// </summary>
    internal unsafe static void* ReleaseStandardEditor(CNedStandardEditor* self, uint flags) {
      DisposeEditor(self);
      if (((int) flags & 1) != 0)
        delete(self);
      return (void*) self;
    }

    /// <summary>
    /// Releases the list by reinterpreting its address as NativeBlock104 and handing that to
    /// ReleaseNn.
    /// </summary>
    internal static unsafe void DisposeFh(PopcornFX.FileHandleList* self) { ReleaseNn((PopcornFX.NativeBlock104*)self); }

    /// <summary>
    /// StringToHGlobalAnsi allocates an unmanaged ANSI copy that the caller then owns and must free
    /// with Marshal.FreeHGlobal. A null string yields a null pointer.
    /// </summary>
    internal static unsafe sbyte* ToNativeAnsiString(string s) {
      IntPtr int_ptr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(s);
      return (sbyte*) int_ptr.ToPointer();
    }

    internal static unsafe void DisposeFi(PopcornFX.StringListHolder* self) { ReleaseOk((PopcornFX.NativeBlock094*)self); }

    /// <summary>
    /// Logs at Debug level under g_LogClass. The temporary ANSI copy is freed right after
    /// LogMessage returns, so LogMessage must not keep the pointer.
    /// </summary>
    internal unsafe static void LogNativeMessage(string str) {
      IntPtr int_ptr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(str);
      LogMessage(PopcornFX.CLog.ELogLevel.E_Debug, g_LogClass, (sbyte*) int_ptr.ToPointer());
      System.Runtime.InteropServices.Marshal.FreeHGlobal(int_ptr);
    }

    /// <summary>
    /// Imports five lists of physical file paths in a fixed order: meshes, atlas images, textures,
    /// fonts, then vector fields. Atlas sources and plain textures both go through
    /// ImportImagesWithProgress. The result is true whatever the imports do.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal unsafe static bool LoadPhysFilePaths(List<string> physFilePathsMesh, List<string> physFilePathsTextureAtlas, List<string> physFilePathsTexture, List<string> physFilePathsFont, List<string> physFilePathsVectorField) {
      ImportAssetListWithProgress(physFilePathsMesh);
      ImportImagesWithProgress(physFilePathsTextureAtlas);
      ImportImagesWithProgress(physFilePathsTexture);
      ImportAssetsWithProgress(physFilePathsFont);
      ImportAssetsWithProgressSimple(physFilePathsVectorField);
      return true;
    }

    /// <summary>
    /// Writes -1 into the first 4 bytes as the invalid-id marker and returns self for chaining.
    /// </summary>
    internal static unsafe PopcornFX.ChunkItem* SetInvalidId(PopcornFX.ChunkItem* self) { *(int*)self = -1; return self; }

    /// <summary>
    /// Like the other Get* handle accessors below, this reads the object pointer stored in the
    /// handle's first 8 bytes. An empty handle therefore yields null.
    /// </summary>
    internal static unsafe PopcornFX.CFilePack* GetFilePack(PopcornFX.Echo* self) { return *(PopcornFX.CFilePack**)self; }

    internal static unsafe void ReleaseCh(PopcornFX.CacheHolder* self) {}

    internal static unsafe void DisposeFu(PopcornFX.AtlasSource* self) { ReleaseFv((PopcornFX.Sage*)self); }

    internal static unsafe void DisposeGn(PopcornFX.ResourceRefA* self) { ReleaseGo((PopcornFX.Moss*)self); }

    internal static unsafe PopcornFX.CImage* GetImage(PopcornFX.Moss* self) { return *(PopcornFX.CImage**)self; }

    internal static unsafe PopcornFX.CRectangleList* GetRectangleList(PopcornFX.RectangleListRef* self) { return *(PopcornFX.CRectangleList**)self; }

    internal static unsafe void ReleaseIo(PopcornFX.IoBlock* self) {}

    internal static unsafe void ReleaseIp(PopcornFX.InputBlock* self) {}

    internal static unsafe PopcornFX.CTexture* GetTexture(PopcornFX.Marsh* self) { return *(PopcornFX.CTexture**)self; }

    internal static unsafe PopcornFX.CRenderTarget* GetRenderTarget(PopcornFX.Rill* self) { return *(PopcornFX.CRenderTarget**)self; }

    internal static unsafe void DisposeJb(PopcornFX.VideoBufferHolder* self) { ReleaseJc((PopcornFX.Esker*)self); }

    internal static unsafe void DisposeIe(PopcornFX.IndexHolder* self) { ReleasePw((PopcornFX.Shoal*)self); }

    internal static unsafe PopcornFX.CShapeDescriptor* GetShapeDescriptor(PopcornFX.Apse* self) { return *(PopcornFX.CShapeDescriptor**)self; }

    internal static unsafe void ReleaseKm(PopcornFX.CornersArray* self) {}

    /// <summary>
    /// Finds an element by adding index times the 32-byte element size to the array's base pointer.
    /// For example, index 3 gives base + 96. There is no bounds check, so index must be below the
    /// element count.
    /// </summary>
    internal static unsafe PopcornFX.CornerSet.TCorners* GetCornersAt(
      PopcornFX.CornersArray* self,
      uint index)
    {
      return (PopcornFX.CornerSet.TCorners*) (*(byte**)self + (ulong) index * 32UL);
    }

    internal static unsafe void DisposeDy(PopcornFX.FramebufferHolder* self) { ReleaseMf((PopcornFX.Heath*)self); }

    internal static unsafe PopcornFX.CFramebuffer* GetFramebuffer(PopcornFX.Heath* self) { return *(PopcornFX.CFramebuffer**)self; }

    /// <summary>
    /// Forwards to ReleaseNb on the same vector.
    /// </summary>
    internal static unsafe void ReleaseStdNb(std.PtrVector* self) { ReleaseNb(self); }

    /// <summary>
    /// Forwards to ReleaseNc on the same vector.
    /// </summary>
    internal static unsafe void ReleaseStdNc(std.NodeVector* self) { ReleaseNc(self); }

    /// <summary>
    /// Uses a 16-byte stride: pos 2 resolves to base + 32. pos is not range-checked.
    /// </summary>
    internal static unsafe PopcornFX.NativeHandleRef* GetFsAt(PopcornFX.NativeBlock104* self, uint pos) { return (PopcornFX.NativeHandleRef*) (*(byte**)self + (ulong) pos * 16UL); }

    internal static unsafe void DisposeFg(PopcornFX.FileGroupHolder* self) { ReleaseNu((PopcornFX.Aster*)self); }

    /// <summary>
    /// Uses an 8-byte stride: pos 5 resolves to base + 40.
    /// </summary>
    internal static unsafe PopcornFX.NativeFileRef* GetFqAt(PopcornFX.NativeBlock112* self, uint pos) { return (PopcornFX.NativeFileRef*) (*(byte**)self + (ulong) pos * 8UL); }

    internal static unsafe void DisposeOa(PopcornFX.FileStreamHolder* self) { ReleaseOb((PopcornFX.Flint*)self); }

    internal static unsafe PopcornFX.CFileStream* GetFileStream(PopcornFX.Flint* self) { return *(PopcornFX.CFileStream**)self; }

    internal static unsafe void DisposeOc(PopcornFX.AtlasListHolder* self) { ReleaseOd((PopcornFX.Pier*)self); }

    internal static unsafe PopcornFX.CTextureAtlasHboTextureList* GetTextureAtlasTextureList(PopcornFX.Pier* self) { return *(PopcornFX.CTextureAtlasHboTextureList**)self; }

    internal static unsafe void DisposeOe(PopcornFX.BillboardHolder* self) { ReleaseOf((PopcornFX.Ivy*)self); }

    internal static unsafe PopcornFX.CParticleRenderer_Billboard* GetBillboardRenderer(PopcornFX.Ivy* self) { return *(PopcornFX.CParticleRenderer_Billboard**)self; }

    internal static unsafe void DisposeOg(PopcornFX.RibbonHolder* self) { ReleaseOh((PopcornFX.Jet*)self); }

    internal static unsafe PopcornFX.CParticleRenderer_Ribbon* GetRibbonRenderer(PopcornFX.Jet* self) { return *(PopcornFX.CParticleRenderer_Ribbon**)self; }

    internal static unsafe void DisposeOi(PopcornFX.SamplerHolder* self) { ReleaseOj((PopcornFX.Oak*)self); }

    internal static unsafe PopcornFX.CParticleSamplerTexture* GetParticleSamplerTexture(PopcornFX.Oak* self) { return *(PopcornFX.CParticleSamplerTexture**)self; }

    /// <summary>
    /// Uses a 16-byte stride over the string entries: pos 1 resolves to base + 16.
    /// </summary>
    internal static unsafe PopcornFX.StringEntry* GetOlAt(PopcornFX.NativeBlock094* self, uint pos) { return (PopcornFX.StringEntry*) (*(byte**)self + (ulong) pos * 16UL); }

    /// <summary>
    /// A string entry begins with its CString, so the same address is returned under the string
    /// type.
    /// </summary>
    internal static unsafe PopcornFX.CString* ToCString(PopcornFX.StringEntry* self) { return (PopcornFX.CString*) self; }

    internal static unsafe PopcornFX.CBaseObject* GetBaseObject(PopcornFX.Sage* self) { return *(PopcornFX.CBaseObject**)self; }

    internal static unsafe PopcornFX.CImage* GetCImage(PopcornFX.Moss* self) { return *(PopcornFX.CImage**)self; }

    internal static unsafe PopcornFX.CRectangleList* GetRectangleListFromOz(PopcornFX.Peat* self) { return *(PopcornFX.CRectangleList**)self; }

    /// <summary>
    /// Masks off bit 31, which holds the allocated flag, leaving the 31-bit count. For example, a
    /// raw value of 0x80000005 gives 5.
    /// </summary>
    internal static unsafe uint GetBitfieldCount(PopcornFX.PackedCount* self) { return (uint) ((uint) *(int*)self & (uint) int.MaxValue); }

    internal static unsafe void ReleasePd(PopcornFX.PlaneEntryArray* self) {}

    internal static unsafe PopcornFX.CSkeleton* GetSkeleton(PopcornFX.Flume* self) { return *(PopcornFX.CSkeleton**)self; }

    internal static unsafe void ReleasePq(PopcornFX.PackedPlaneArray* self) {}

    internal static unsafe PopcornFX.CResourceTexture* GetResourceTexture(PopcornFX.Weir* self) { return *(PopcornFX.CResourceTexture**)self; }

    internal static unsafe PopcornFX.IndexBlock* GetIbFromPw(PopcornFX.Shoal* self) { return *(PopcornFX.IndexBlock**)self; }

    internal static unsafe PopcornFX.CSimulationCache* GetSimulationCache(PopcornFX.Drift* self) { return *(PopcornFX.CSimulationCache**)self; }

    internal static unsafe PopcornFX.CTimelineTask* GetTimelineTask(PopcornFX.Tide* self) { return *(PopcornFX.CTimelineTask**)self; }

    internal static unsafe PopcornFX.CTimelineTrack* GetTimelineTrack(PopcornFX.Wash* self) { return *(PopcornFX.CTimelineTrack**)self; }

    internal static unsafe PopcornFX.CSkeletonAnimation* GetSkeletonAnimation(PopcornFX.Glen* self) { return *(PopcornFX.CSkeletonAnimation**)self; }

    internal static unsafe PopcornFX.CHmlSkinDescriptor* GetHmlSkinDescriptor(PopcornFX.Lark* self) { return *(PopcornFX.CHmlSkinDescriptor**)self; }

    internal static unsafe PopcornFX.CSkeletonState* GetSkeletonState(PopcornFX.Inlet* self) { return *(PopcornFX.CSkeletonState**)self; }

    internal static unsafe void CopyStringRange(std.PtrVector* self, sbyte** first, sbyte** last) {}

    internal static unsafe std.PtrAllocator* IdentityRv(std.PtrAllocator* self) { return self; }

    internal static unsafe std.PtrAllocatorAlt* SelectRx(std.PtrAllocatorSelector* self, std.PtrAllocatorAlt* allocator) { return allocator; }

    internal static unsafe void ReleaseNcRange(std.NodeVector* self, std.Node* first, std.Node* last) {}

    internal static unsafe std.NodeAllocator* IdentitySa(std.NodeAllocator* self) { return self; }

    internal static unsafe std.NodeAllocatorAlt* SelectSc(std.NodeAllocatorSelector* self, std.NodeAllocatorAlt* allocator) { return allocator; }

    internal static unsafe PopcornFX.NativeHandleRef* GetFsFromSi(PopcornFX.NativeHandle110* self) { return *(PopcornFX.NativeHandleRef**)self; }

    internal static unsafe PopcornFX.CTextureAtlas* GetTextureAtlas(PopcornFX.Narrows* self) { return *(PopcornFX.CTextureAtlas**)self; }

    internal static unsafe CNedEditorBase_Data* GetEditorBaseData(PopcornFX.Hazel* self) { return *(CNedEditorBase_Data**)self; }

    internal static unsafe PopcornFX.NativeFileRef* GetFqFromSn(PopcornFX.NativeHandle117* self) { return *(PopcornFX.NativeFileRef**)self; }

    internal static unsafe PopcornFX.CFileStream* GetFileStreamHandle(PopcornFX.Flint* self) { return *(PopcornFX.CFileStream**)self; }

    internal static unsafe PopcornFX.StringEntry* GetOlFromSo(PopcornFX.NativeHandle100* self) { return *(PopcornFX.StringEntry**)self; }

    internal static unsafe void ReorderPackedPlanes(
      PopcornFX.CPackedPlaneAndAbsPlane* data,
      uint start,
      uint end)
    {}

    internal static unsafe void ReorderBv(PopcornFX.PlaneEntry* data, uint start, uint end) {}

    /// <summary>
    /// Uses a 12-byte stride: index 4 resolves to base + 48.
    /// </summary>
    internal static unsafe PopcornFX.PlaneEntry* GetBvAt(PopcornFX.PlaneEntryArray* self, uint index) { return (PopcornFX.PlaneEntry*) (*(byte**)self + (ulong) index * 12UL); }

    /// <summary>
    /// Uses a 32-byte stride: index 2 resolves to base + 64.
    /// </summary>
    internal static unsafe PopcornFX.CPackedPlaneAndAbsPlane* GetPackedPlaneAt(PopcornFX.PackedPlaneArray* self, uint index) { return (PopcornFX.CPackedPlaneAndAbsPlane*) (*(byte**)self + (ulong) index * 32UL); }

    /// <summary>
    /// ulong.MaxValue &gt;&gt; 3 is the largest count of 8-byte elements whose byte size still fits
    /// in 64 bits. The allocators below use the same bound.
    /// </summary>
    internal static unsafe ulong GetMaxStdNbSize(std.PtrVector* self) { return ulong.MaxValue >> 3; }

    internal static unsafe void FreeNbRange(std.PtrVector* self, sbyte** _First, sbyte** _Last) {}

    internal static unsafe std.PtrAllocatorAlt* IdentityRx(std.PtrAllocatorAlt* self) { return self; }

    /// <summary>
    /// The element count is not needed to free the block; only the pointer goes to delete.
    /// </summary>
    internal static unsafe void DeallocateRx(std.PtrAllocatorAlt* self, sbyte** ptr, ulong _Count) { delete(ptr); }

    /// <summary>
    /// The bound here is ulong.MaxValue &gt;&gt; 4 because nodes are 16 bytes each.
    /// </summary>
    internal static unsafe ulong GetMaxNcSize(std.NodeVector* self) { return ulong.MaxValue >> 4; }

    internal static unsafe void ReleaseNcIterators(std.NodeVector* self, std.Node* _First, std.Node* _Last) {}

    internal static unsafe std.NodeAllocatorAlt* IdentitySc(std.NodeAllocatorAlt* self) { return self; }

    internal static unsafe void DeallocateSc(std.NodeAllocatorAlt* self, std.Node* ptr, ulong _Count) { delete(ptr); }

    internal static unsafe PopcornFX.MeshBlock.MeshChunk* GetMbMc(PopcornFX.Inch* self) { return *(PopcornFX.MeshBlock.MeshChunk**)self; }

    internal static unsafe void DeallocateRv(std.PtrAllocator* self, sbyte** ptr, ulong count) { delete(ptr); }

    /// <summary>
    /// Allocates count 8-byte pointers. A count of 0 returns null without allocating, and count 3
    /// requests 24 bytes.
    /// </summary>
    internal static unsafe sbyte** AllocateRxBuffer(std.PtrAllocatorAlt* _Al, ulong count)
    {
      void* buffer = null;
      if (count > 0UL)
      {
        // The size check runs before AllocateMemory, so a count whose byte size would wrap never
        // reaches the allocator. On rejection or allocation failure, ShutdownRuntime is called and
        // null is returned.
        if (count > ulong.MaxValue >> 3 || (buffer = AllocateMemory(count * 8UL)) == null)
        {
          ShutdownRuntime();
          return null;
        }
      }
      return (sbyte**) buffer;
    }

    internal static unsafe ulong GetMaxRxSize(std.PtrAllocatorAlt* self) { return ulong.MaxValue >> 3; }

    internal static unsafe void DeallocateSa(std.NodeAllocator* self, std.Node* ptr, ulong count) { delete(ptr); }

    /// <summary>
    /// Same rules as AllocateRxBuffer, but for 16-byte nodes: count 3 requests 48 bytes, and counts
    /// above ulong.MaxValue &gt;&gt; 4 are rejected.
    /// </summary>
    internal static unsafe std.Node* AllocateScBuffer(std.NodeAllocatorAlt* _Al, ulong count)
    {
      void* buffer = null;
      if (count > 0UL)
      {
        if (count > ulong.MaxValue >> 4 || (buffer = AllocateMemory(count * 16UL)) == null)
        {
          ShutdownRuntime();
          return null;
        }
      }
      return (std.Node*) buffer;
    }

    internal static unsafe ulong GetMaxScSize(std.NodeAllocatorAlt* self) { return ulong.MaxValue >> 4; }

    /// <summary>
    /// Same sizing, zero-count and failure rules as AllocateRxBuffer, for the other pointer
    /// allocator.
    /// </summary>
    internal static unsafe sbyte** AllocateRvBuffer(std.PtrAllocator* self, ulong count)
    {
      void* buffer = null;
      if (count > 0UL)
      {
        if (count > ulong.MaxValue >> 3 || (buffer = AllocateMemory(count * 8UL)) == null)
        {
          ShutdownRuntime();
          return null;
        }
      }
      return (sbyte**) buffer;
    }

    internal static unsafe ulong GetMaxRvCount(std.PtrAllocator* _Al) { return ulong.MaxValue >> 3; }

    /// <summary>
    /// Same sizing, zero-count and failure rules as AllocateScBuffer, for the other node allocator.
    /// </summary>
    internal static unsafe std.Node* AllocateSaBuffer(std.NodeAllocator* self, ulong count)
    {
      void* buffer = null;
      if (count > 0UL)
      {
        if (count > ulong.MaxValue >> 4 || (buffer = AllocateMemory(count * 16UL)) == null)
        {
          ShutdownRuntime();
          return null;
        }
      }
      return (std.Node*) buffer;
    }

    internal static unsafe ulong GetMaxSaSize(std.NodeAllocator* _Al) { return ulong.MaxValue >> 4; }

    internal static unsafe PopcornFX.NotchData* GetVhFromVk(PopcornFX.Notch* self) { return *(PopcornFX.NotchData**)self; }

    internal static unsafe ulong GetRvMaxAllocation(std.PtrAllocator* self) { return ulong.MaxValue >> 3; }

    internal static unsafe ulong GetSaMaxAllocation(std.NodeAllocator* self) { return ulong.MaxValue >> 4; }

    internal static unsafe PopcornFX.KeyBlock* IdentityCk(PopcornFX.KeyBlock* self) { return self; }

    /// <summary>
    /// Zeroes the whole word, clearing both the count and the allocated flag, then returns self.
    /// </summary>
    internal static unsafe PopcornFX.PackedCount* ClearPbFlags(PopcornFX.PackedCount* self) { *(int*)self = 0; return self; }

    internal static unsafe void ResetPb(PopcornFX.PackedCount* self) { ClearPb(self); }

    /// <summary>
    /// Compares the two values as unsigned and returns a pointer to the larger. A tie returns
    /// second, and 0xFFFFFFFF beats 3 even though it is negative as an int.
    /// </summary>
    internal static unsafe uint* MaxUintPointer(uint* first, uint* second) { return (uint) *(int*)first <= (uint) *(int*)second ? second : first; }

    internal static unsafe PopcornFX.PlaneEntry* IdentityBv(PopcornFX.PlaneEntry* self) { return self; }

    /// <summary>
    /// Looks the name up in the shared g_TypeDictionary by its GUID chunk item through GetTypeName.
    /// </summary>
    internal static unsafe PopcornFX.CString* FindStringByGuid(PopcornFX.ChunkItem nameGUID) { return GetTypeName(g_TypeDictionary, nameGUID); }

    /// <summary>
    /// Reads the stored address and returns early if it is zero. Otherwise it hands the address to
    /// CommitMemoryRegion with CPU origin and then zeroes the handle, so a second call finds zero
    /// and does nothing.
    /// </summary>
    internal static unsafe void ReleaseSi(PopcornFX.NativeHandle110* self) {
      ulong num;
      if (!((long) (num = (ulong) *(long*)self) != 0L))
        return;
      CommitMemoryRegion((void*) num, PopcornFX.Mem.EOrigin.EOrigin_CPU);
      *(long*)self = 0;
    }

    /// <summary>
    /// Dereferences s once and copies the null-terminated string it points to, so both s and *s
    /// must be non-null.
    /// </summary>
    internal unsafe static string PtrToStringAnsi(sbyte** s) {
      return new string(*s);
    }

    /// <summary>
    /// Same release-and-clear sequence as ReleaseSi, for this handle type.
    /// </summary>
    internal static unsafe void ReleaseSo(PopcornFX.NativeHandle100* self) {
      ulong num;
      if (!((long) (num = (ulong) *(long*)self) != 0L))
        return;
      CommitMemoryRegion((void*) num, PopcornFX.Mem.EOrigin.EOrigin_CPU);
      *(long*)self = 0;
    }

    internal static unsafe sbyte** IdentitySbytePtr(sbyte** _Val) { return _Val; }

    /// <summary>
    /// Placement copy of one 8-byte pointer value into _Ptr. A null destination does nothing. The
    /// flag ensures the placement delete runs if the copy throws before flag is set.
    /// </summary>
    internal static unsafe void ConstructRxCopy(std.PtrAllocatorAlt* self, sbyte** _Ptr, sbyte** _Val) {
      sbyte** ptr = _Ptr;
      bool flag = false;
      try
      {
        if (_Ptr == null)
        {
          flag = true;
          return;
        }
        *(long*)_Ptr = *(long*)_Val;
        flag = true;
      }
      finally
      {
        if (!flag)
          delete(ptr, _Ptr);
      }
    }

    /// <summary>
    /// Copies the 8-byte pointer value into an already-constructed slot, skipping a null
    /// destination.
    /// </summary>
    internal static unsafe void AssignRxCopy(std.PtrAllocatorAlt* self, sbyte** _Ptr, sbyte** _Val) {
      if (_Ptr == null)
        return;
      *(long*)_Ptr = *(long*)_Val;
    }

    internal static unsafe std.Node* IdentityNd(std.Node* _Val) { return _Val; }

    internal static unsafe std.Node* IdentityNdArg(std.Node* _Arg) { return _Arg; }

    internal static unsafe void ReleasePackedPlane(PopcornFX.CPackedPlaneAndAbsPlane* @object) {}

    internal static unsafe void DestroyRxRange(sbyte** _First, sbyte** _Last, std.PtrAllocatorAlt* _Al) {}

    internal static unsafe void DestroyScRange(std.Node* _First, std.Node* _Last, std.NodeAllocatorAlt* _Al) {}

    /// <summary>
    /// Same overflow guard, zero-count result and failure handling as AllocateRxBuffer. typeTag
    /// does not affect the size or the result.
    /// </summary>
    internal static unsafe sbyte** AllocatePtrArray(ulong count, sbyte** typeTag)
    {
      void* buffer = null;
      if (count > 0UL)
      {
        if (count > ulong.MaxValue >> 3 || (buffer = AllocateMemory(count * 8UL)) == null)
        {
          ShutdownRuntime();
          return null;
        }
      }
      return (sbyte**) buffer;
    }

    /// <summary>
    /// Same rules as AllocateScBuffer for 16-byte nodes. typeTag does not affect the size or the
    /// result.
    /// </summary>
    internal static unsafe std.Node* AllocateNdArray(ulong count, std.Node* typeTag)
    {
      void* buffer = null;
      if (count > 0UL)
      {
        if (count > ulong.MaxValue >> 4 || (buffer = AllocateMemory(count * 16UL)) == null)
        {
          ShutdownRuntime();
          return null;
        }
      }
      return (std.Node*) buffer;
    }

    internal static void ReservedHookA() {}

    internal static void ReservedHookB() {}

    internal static void ReservedHookC() {}

    /// <summary>
    /// Copies the declaration by reinterpreting both sides as NativeBlock083 and delegating to
    /// AssignGq, then returns self.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe PopcornFX.SVertexDeclaration* AssignVertexDeclaration(PopcornFX.SVertexDeclaration* self, PopcornFX.SVertexDeclaration* other) { AssignGq((PopcornFX.NativeBlock083*)self, (PopcornFX.NativeBlock083*)other); return self; }

    internal static unsafe PopcornFX.FunctionBlock* IdentityFn(PopcornFX.FunctionBlock* self) { return self; }

    /// <summary>
    /// Same AssignGq delegation as the vertex declaration assignment, for the layout holder.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe PopcornFX.LayoutHolder* AssignBu(PopcornFX.LayoutHolder* self, PopcornFX.LayoutHolder* other) { AssignGq((PopcornFX.NativeBlock083*)self, (PopcornFX.NativeBlock083*)other); return self; }

    /// <summary>
    /// Keeps bit 31 and replaces the low 31 bits with count. For example, raw 0x80000002 with count
    /// 9 becomes 0x80000009. A count with bit 31 set would also set the flag, so counts must stay
    /// below 2^31.
    /// </summary>
    internal static unsafe void SetPbCount(PopcornFX.PackedCount* self, uint count) { *(int*)self = (int) *(int*)self & int.MinValue; *(int*)self = (int) *(int*)self | (int) count; }

    internal static unsafe PopcornFX.CornerSet.TCorners* GetCornersFromQi(PopcornFX.NativeHandle111* self) { return *(PopcornFX.CornerSet.TCorners**)self; }

    internal static unsafe PopcornFX.NativeHandleRef* GetFsHandle(PopcornFX.NativeHandle110* self) { return *(PopcornFX.NativeHandleRef**)self; }

    internal static unsafe void ReleaseWa(PopcornFX.WaveBlock* self) {}

    /// <summary>
    /// True exactly when bit 31, the allocated flag, is set. Any count in the low bits is ignored.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsPbAllocated(PopcornFX.PackedCount* self) { return (uint) ((uint) *(int*)self >> 31) > 0U; }

    internal static unsafe PopcornFX.CVideoBuffer* GetVideoBuffer(PopcornFX.Esker* self) { return *(PopcornFX.CVideoBuffer**)self; }

    internal static unsafe void ReorderGq(PopcornFX.NativeBlock083* self, uint start, uint end) {}

    /// <summary>
    /// Forwards to the AllocateAligned overload that takes a plain void* and casts its result back
    /// to byte*.
    /// </summary>
    internal static unsafe byte* AllocateAligned(PopcornFX.Mem.TAllocHelper* self, byte* ptr, uint count, uint alignment) { return (byte*) AllocateAligned((void*) ptr, count, alignment); }

    /// <summary>
    /// Reads the array's base pointer and passes it with the same range to ReorderFs.
    /// </summary>
    internal static unsafe void ReorderNn(PopcornFX.NativeBlock104* self, uint start, uint end) { ReorderFs(*(PopcornFX.NativeHandleRef**)self, start, end); }

    internal static unsafe sbyte** IdentitySbyteArg(sbyte** _Arg) { return _Arg; }

    internal static unsafe int* IdentityIntArg(int* _Arg) { return _Arg; }

    /// <summary>
    /// Reads the object pointer from the holder's first field and resolves it through
    /// ResolveBaseObject with a type-specific handler. The next three functions differ only in the
    /// handler global, so each cast matches the handler used.
    /// </summary>
    internal static unsafe PopcornFX.CTextureAtlasHboTextureList* ResolveTextureAtlasList(PopcornFX.AtlasSource* ptr) { return (PopcornFX.CTextureAtlasHboTextureList*) ResolveBaseObject(*(PopcornFX.CBaseObject**)ptr, g_HandlerTextureAtlasList); }

    internal static unsafe PopcornFX.CParticleRenderer_Billboard* ResolveBillboardRenderer(PopcornFX.AtlasSource* ptr) { return (PopcornFX.CParticleRenderer_Billboard*) ResolveBaseObject(*(PopcornFX.CBaseObject**)ptr, g_HandlerBillboard); }

    internal static unsafe PopcornFX.CParticleRenderer_Ribbon* ResolveRibbonRenderer(PopcornFX.AtlasSource* ptr) { return (PopcornFX.CParticleRenderer_Ribbon*) ResolveBaseObject(*(PopcornFX.CBaseObject**)ptr, g_HandlerRibbon); }

    internal static unsafe PopcornFX.CParticleSamplerTexture* ResolveSamplerTexture(PopcornFX.AtlasSource* ptr) { return (PopcornFX.CParticleSamplerTexture*) ResolveBaseObject(*(PopcornFX.CBaseObject**)ptr, g_HandlerSamplerTexture); }

    /// <summary>
    /// Reads the base pointer of the string entries and passes it with the same range to ReorderOl.
    /// </summary>
    internal static unsafe void ReorderOk(PopcornFX.NativeBlock094* self, uint start, uint end) { ReorderOl(*(PopcornFX.StringEntry**)self, start, end); }

    /// <summary>
    /// Same null-guarded placement copy and failure cleanup as ConstructRxCopy, for the other
    /// pointer allocator.
    /// </summary>
    internal static unsafe void ConstructRvCopy(std.PtrAllocator* _Al, sbyte** _Ptr, sbyte** _Val) {
      sbyte** ptr = _Ptr;
      bool flag = false;
      try
      {
        if (_Ptr == null)
        {
          flag = true;
          return;
        }
        *(long*)_Ptr = *(long*)_Val;
        flag = true;
      }
      finally
      {
        if (!flag)
          delete(ptr, _Ptr);
      }
    }

    internal static unsafe sbyte** ForwardSbytePtr(sbyte** _Arg) { return _Arg; }

    internal static unsafe void AssignRvCopy(std.PtrAllocator* _Al, sbyte** _Ptr, sbyte** _Val) {
      if (_Ptr == null)
        return;
      *(long*)_Ptr = *(long*)_Val;
    }

    /// <summary>
    /// Returns the scalar tag; overloads that take it treat the range as plain pointers that need
    /// no destructor calls.
    /// </summary>
    internal static unsafe std._Scalar_ptr_iterator_tag ScalarIteratorTag(
      sbyte** first,
      sbyte** last)
    {
      return new std._Scalar_ptr_iterator_tag();
    }

    internal static unsafe void DestroyRxRangeScalar(sbyte** _First, sbyte** _Last, std.PtrAllocatorAlt* _Al, std._Scalar_ptr_iterator_tag tag) {}

    /// <summary>
    /// Returns the nonscalar tag, which selects the node overloads such as UninitializedMoveNd.
    /// </summary>
    internal static unsafe std._Nonscalar_ptr_iterator_tag NonscalarIteratorTag(
      std.Node* first,
      std.Node* last)
    {
      return new std._Nonscalar_ptr_iterator_tag();
    }

    internal static unsafe void DestroyScRangeNonscalar(std.Node* _First, std.Node* _Last, std.NodeAllocatorAlt* _Al, std._Nonscalar_ptr_iterator_tag tag) {}

    /// <summary>
    /// Moves the node range into uninitialized storage at _Dest through UninitializedMoveNd with
    /// the nonscalar tag, and returns whatever that call returns.
    /// </summary>
    internal static unsafe std.Node* CopyNdRange(std.Node* _First, std.Node* _Last, std.Node* _Dest, std.NodeAllocatorAlt* _Al) { return UninitializedMoveNd(_First, _Last, _Dest, _Al, (std.Node*) null, new std._Nonscalar_ptr_iterator_tag()); }

    internal static unsafe PopcornFX.ZoneBlock* IdentityZb(PopcornFX.ZoneBlock* self) { return self; }

    /// <summary>
    /// Clears bit 31 and then sets it only when allocated is true, leaving the count intact. For
    /// example, raw 5 with true becomes 0x80000005.
    /// </summary>
    internal static unsafe void SetPbAllocatedFlag(PopcornFX.PackedCount* self, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool allocated)
    {
      int flagBits = !allocated ? 0 : int.MinValue;
      uint uint32 = (uint) flagBits;
      *(int*)self = (int) *(int*)self & int.MaxValue;
      *(int*)self = (int) *(int*)self | (int) uint32;
    }

    internal static unsafe void ReleaseAbx(PopcornFX.StreamCodeArray* self) {}

    /// <summary>
    /// Same null-guarded 8-byte pointer copy as AssignRvCopy.
    /// </summary>
    internal static unsafe void AssignRvValue(std.PtrAllocator* self, sbyte** _Ptr, sbyte** _Val) {
      if (_Ptr == null)
        return;
      *(long*)_Ptr = *(long*)_Val;
    }

    internal static unsafe void ReleaseVf(PopcornFX.InchHolder* self) { ReleaseVg((PopcornFX.Inch*)self); }

    internal static unsafe void ReorderStreamCodes(PopcornFX.SVStreamCode* data, uint start, uint end) {}

    internal static unsafe void ReorderFs(PopcornFX.NativeHandleRef* data, uint start, uint end) {}

    /// <summary>
    /// Same guarded placement copy as ConstructRvCopy; the flag routes an exception through the
    /// placement delete.
    /// </summary>
    internal static unsafe void ConstructRvValue(std.PtrAllocator* self, sbyte** _Ptr, sbyte** _Val) {
      sbyte** ptr = _Ptr;
      bool flag = false;
      try
      {
        if (_Ptr == null)
        {
          flag = true;
          return;
        }
        *(long*)_Ptr = *(long*)_Val;
        flag = true;
      }
      finally
      {
        if (!flag)
          delete(ptr, _Ptr);
      }
    }

    internal static unsafe sbyte** ForwardSbyteSrc(sbyte** _Src) { return _Src; }

    /// <summary>
    /// Stores the address _Src into *_Dest as a 64-bit value and returns _Dest for chaining.
    /// </summary>
    internal static unsafe sbyte*** StorePtrPtr(sbyte*** _Dest, sbyte** _Src)
    {
      *(long*)_Dest = (long) _Src;
      return _Dest;
    }

    internal static unsafe void ReleaseScPtr(std.NodeAllocatorAlt* self, std.Node* _Ptr) {}

    internal static unsafe std.Node* IdentityNdSrc(std.Node* _Src) { return _Src; }

    internal static unsafe std.Node* CopyNdRangeFrom(std.Node* _First, std.Node* _Last, std.Node* _Dest, std.NodeAllocatorAlt* _Al) { return UninitializedMoveNd(_First, _Last, _Dest, _Al, (std.Node*) null, new std._Nonscalar_ptr_iterator_tag()); }

    /// <summary>
    /// Node version of StorePtrPtr: writes the node address into *_Dest and returns _Dest.
    /// </summary>
    internal static unsafe std.Node** StoreNdPtr(std.Node** _Dest, std.Node* _Src)
    {
      *(long*)_Dest = (long) _Src;
      return _Dest;
    }

    internal static unsafe void ReleaseStreamCode(PopcornFX.SVStreamCode* @object) {}

    internal static unsafe void ReleaseFs(PopcornFX.NativeHandleRef* @object) {}

    /// <summary>
    /// A string entry is its CString, so disposing the entry disposes that string.
    /// </summary>
    internal static unsafe void DisposeOl(PopcornFX.StringEntry* @object) { DisposeString((PopcornFX.CString*) @object); }

    /// <summary>
    /// Bit 0 of flags decides whether the entry's memory is freed. The entry is not disposed first;
    /// only the storage is released.
    /// </summary>
    internal static unsafe void* DestroyFs(PopcornFX.NativeHandleRef* self, uint flags) {
      if (((int) flags & 1) != 0)
        delete(self);
      return (void*) self;
    }

    /// <summary>
    /// Always disposes the embedded string, then frees the entry itself only when bit 0 of flags is
    /// set. Returns self.
    /// </summary>
    internal static unsafe void* DestroyOl(PopcornFX.StringEntry* self, uint flags) {
      DisposeString((PopcornFX.CString*)self);
      if (((int) flags & 1) != 0)
        delete(self);
      return (void*) self;
    }

    internal static unsafe PopcornFX.SVStreamCode* GetStreamCodeFromAbx(PopcornFX.StreamCodeArray* self) { return *(PopcornFX.SVStreamCode**)self; }

    internal static unsafe void ReleaseOl(PopcornFX.StringEntry* self) { DisposeString((PopcornFX.CString*)self); }

    /// <summary>
    /// Uses a 4-byte stride: index 6 resolves to base + 24.
    /// </summary>
    internal static unsafe PopcornFX.SVStreamCode* GetStreamCodeAt(PopcornFX.StreamCodeArray* self, uint index) { return (PopcornFX.SVStreamCode*) (*(byte**)self + (ulong) index * 4UL); }

    internal static unsafe PopcornFX.CCameraComplexLensInstance* GetCameraLensInstance(PopcornFX.Violet* self) { return *(PopcornFX.CCameraComplexLensInstance**)self; }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ResizePbCount(PopcornFX.PackedCount* self, uint newSize) {
      uint num = (uint) *(int*)self;
      if (newSize < (uint) ((int) num & int.MaxValue))
        *(int*)self = (int) (num & int.MinValue) | (int) newSize;
      if (!ReservePb(self, newSize))
        return false;
      *(int*)self = (int) *(int*)self & int.MinValue;
      *(int*)self = (int) *(int*)self | (int) newSize;
      return true;
    }

    /// <summary>
    /// Ignores value and always returns a null pointer.
    /// </summary>
    internal static unsafe sbyte** NullSbytePtr(sbyte** value) { return (sbyte**) null; }

    internal static unsafe void ReleaseSaPtr(std.NodeAllocator* _Al, std.Node* _Ptr) {}

    internal static unsafe std.Node* NullNdPtr(std.Node* value) { return (std.Node*) null; }

    internal static unsafe sbyte** ForwardSbytePtrArg(sbyte** _Arg) { return _Arg; }

    internal static unsafe int* ForwardIntPtr(int* _Arg) { return _Arg; }

    internal static unsafe void ReleaseSaBuffer(std.NodeAllocator* self, std.Node* _Ptr) {}

    internal static uint GetZeroUint() { return 0; }

    /// <summary>
    /// Placement form that takes a specializer. Neither size nor specializer is read, and the
    /// caller's object address is returned unchanged.
    /// </summary>
    internal static unsafe void* PlacementAllocateSpecialized(
      ulong size,
      PopcornFX.CMemSpecializer* specializer,
      void* @object)
    {
      return @object;
    }

    /// <summary>
    /// Releases through CommitMemoryRegion with CPU origin, the same call ReleaseSi and ReleaseSo
    /// make on their stored addresses.
    /// </summary>
    internal static unsafe void FreeMemory(void* ptr) { CommitMemoryRegion(ptr, PopcornFX.Mem.EOrigin.EOrigin_CPU); }

    internal static float GetZeroFloat() { return 0.0f; }

    internal static float GetOneFloat() { return 1f; }
  }
