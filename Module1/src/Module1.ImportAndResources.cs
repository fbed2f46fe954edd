/*
 * Bridges managed editor code to native engine objects through raw pointer access and thin
 * wrappers over native release, assign and resize helpers. Most handle types are treated as a
 * block whose first 8 bytes hold an object or array pointer; getters read that slot, swaps
 * exchange it, resets null it, and indexed accessors add a fixed stride to it. Release helpers
 * either hand a native buffer back through CommitMemoryRegion and zero the slot, or forward to a
 * type-specific release call. A family of import wrappers shows the shared
 * HHTools.ImportAssetProgression window around a batch of imports, creating it first and hiding it
 * last.
 */
using System;
using System.Collections.Generic;
using PopcornFX;
internal unsafe partial class Module1{
	/// <summary>
	/// Exchanges the two object-file pointers in place; the temporary keeps the first value while
	/// its slot is overwritten.
	/// </summary>
	internal static void SwapObjectFilePointers(CBaseObjectFile** a, CBaseObjectFile** b)
	{
		CBaseObjectFile* f = *a;
		*a = *b;
		*b = f;
	}
	/// <summary>
	/// Runs the release step on the object, then frees its memory only when bit 0 of A_0 is set.
	/// With A_0 = 1 the block is deleted, and with A_0 = 0 it is only released. Either way the same
	/// address is returned, so the caller must not dereference it after a deleting call.
	/// </summary>
	internal static void* DestroyAvxObject(NativeBlock096Ref* a, UInt32 A_0)
	{
		ReleaseNativeBlock096(((NativeBlock096*)(a)));
		if (((A_0 & ((UInt32)1)) != 0))
		{
			delete(((void*)(a)));
		}
		return a;
	}
	/// <summary>
	/// Same flag rule as DestroyAvxObject, but the release step is ReleaseUmber: bit 0 of A_0
	/// decides whether the memory is also deleted.
	/// </summary>
	internal static void* DestroyFxObject(ObjectFileRef* a, UInt32 A_0)
	{
		ReleaseUmber(((Umber*)(a)));
		if (((A_0 & ((UInt32)1)) != 0))
		{
			delete(((void*)(a)));
		}
		return a;
	}
	internal static void ReleaseAvxObject(NativeBlock096Ref* a)
	{
		ReleaseNativeBlock096(((NativeBlock096*)(a)));
	}
	/// <summary>
	/// Each element is 8 bytes, so the byte count is count * 8; for example, count = 3 copies 24
	/// bytes. The product is formed in 64 bits and then cast to UInt32, so counts above 536870911
	/// lose their high bits.
	/// </summary>
	internal static void CopyFuBlock(AtlasSource* dst, AtlasSource* src, UInt32 count)
	{
		CopyMemoryBlock(dst, src, ((UInt32)(count * ((UInt64)8))));
	}
	internal static void ReleaseBaseObjectRange(CBaseObject** data, UInt32 start, UInt32 end)
	{
	}
	internal static void ReleaseCStringObject(StringHolder* @object)
	{
		DisposeString(((CString*)(@object)));
	}
	/// <summary>
	/// Disposes the string held by the object, then deletes the object itself only if bit 0 of A_0
	/// is set.
	/// </summary>
	internal static void* DestroyCStringObject(StringHolder* a, UInt32 A_0)
	{
		DisposeString(((CString*)(a)));
		if (((A_0 & ((UInt32)1)) != 0))
		{
			delete(((void*)(a)));
		}
		return a;
	}
	internal static void ReleaseCStringRef(StringHolder* a)
	{
		DisposeString(((CString*)(a)));
	}
	/// <summary>
	/// Forwards to the shared base-object manager and always passes true as the first argument
	/// along with the message id.
	/// </summary>
	internal static void ExecutePendingTasks(UInt32 msgID)
	{
		global::HHTools.HHBaseObjectManager.ExecutePendingTasks(true, msgID);
	}
	/// <summary>
	/// A zero IntPtr makes this a no-op. Otherwise, if the key is registered in the manager's
	/// BaseObjects table, the CBaseObject pointer stored in the first slot of the block is read and
	/// unregistered under that key. ReleaseSage and CommitMemoryRegion run whether or not the key
	/// was found. The pointer is read before those two calls because it lives inside the block they
	/// release.
	/// </summary>
	internal static void UnregisterBaseObject(string key, global::System.IntPtr @object)
	{
		AtlasSource* a = (AtlasSource*)@object.ToPointer();
		if (a != null)
		{
			global::HHTools.HHBaseObjectManager i
				= global::HHTools.HHBaseObjectManager.Instance;
			if (global::HHTools.HHBaseObjectManager.BaseObjects.ContainsKey(
				key))
			{
				CBaseObject* b = *((CBaseObject**)(a));
				UnregisterManagedObject(key, b);
			}
			ReleaseSage(((Sage*)(a)));
			CommitMemoryRegion(((void*)(a)), global::PopcornFX.Mem.EOrigin.Engine_Default_X);
		}
	}
	internal static void ReservedHookOne()
	{
	}
	internal static void ReservedHookTwo()
	{
	}
	internal static void ReservedHookThree()
	{
	}
	/// <summary>
	/// An empty list returns true before any progress window is created. Otherwise the window is
	/// initialised with a total of count * 0.01, so 50 paths give 0.5. Each path then goes through
	/// ImportAsset in list order, the window is hidden, and the result is true regardless of what
	/// the imports did.
	/// </summary>
	internal static bool ImportAssetsWithProgress(global::System.Collections.Generic.List<
		string> objs)
	{
		if (objs.Count == ((int)0))
		{
			return true;
		}
		global::HHTools.ImportAssetProgression.CreateAndInitialize((((
			int)(objs.Count)) * 0.01f));
		int a = ((int)0);
		// The if guarding the do-while makes this equivalent to a plain for loop over every index
		// from 0 to Count - 1.
		if (a < objs.Count)
		{
			do
			{
				ImportAsset(objs[a]);
				a = (a + ((int)1));
			}
			while (a < objs.Count);
		}
		global::HHTools.ImportAssetProgression.HideAndDestroy();
		return true;
	}
	internal static void ReservedHookFour()
	{
	}
	internal static void ReservedHookFive()
	{
	}
	internal static void ReservedHookSix()
	{
	}
	internal static CResourceManager* GetResourceManager()
	{
		return ResourceManagerInstance;
	}
	internal static void ReleaseResourceHandle(ResourceMeshRef* a)
	{
		ReleaseTarn(((Tarn*)(a)));
	}
	/// <summary>
	/// Unlike ImportAssetsWithProgress, the progress total here is the raw count, so 50 paths give
	/// 50, and each path goes through ImportAssetFile instead. An empty list still returns true
	/// without showing the window.
	/// </summary>
	internal static bool ImportAssetListWithProgress(global::System.Collections.Generic.List<
		string> objs)
	{
		if (objs.Count == ((int)0))
		{
			return true;
		}
		global::HHTools.ImportAssetProgression.CreateAndInitialize((((
			float)(objs.Count))));
		int a = ((int)0);
		if (a < objs.Count)
		{
			do
			{
				ImportAssetFile(objs[a]);
				a = (a + ((int)1));
			}
			while (a < objs.Count);
		}
		global::HHTools.ImportAssetProgression.HideAndDestroy();
		return true;
	}
	/// <summary>
	/// A single file always uses a progress total of 1 and returns true. No emptiness check is
	/// done, so obj goes to ImportAssetFile as given.
	/// </summary>
	internal static bool ImportSingleAssetWithProgress(string obj)
	{
		global::HHTools.ImportAssetProgression.CreateAndInitialize((((
			float)(1f))));
		ImportAssetFile(obj);
		global::HHTools.ImportAssetProgression.HideAndDestroy();
		return true;
	}
	/// <summary>
	/// Adds 1 to the 32-bit counter at the start of the object and returns what IncrementCounter
	/// returns.
	/// </summary>
	internal static UInt32 IncrementRefCount(Twig* a, int A_0)
	{
		return IncrementCounter(((UInt32*)(a)), ((UInt32)1));
	}
	/// <summary>
	/// Passes UInt32.MaxValue, which is the 32-bit two's-complement form of -1, so a wrapping
	/// addition of it lowers the counter by one.
	/// </summary>
	internal static UInt32 DecrementRefCount(Twig* a, int A_0)
	{
		return IncrementCounter(((UInt32*)(a)), ((UInt32)global::System.UInt32.MaxValue)
			);
	}
	/// <summary>
	/// Overwrites the stored pointer with null without calling any release on the old value, and
	/// returns the same handle.
	/// </summary>
	internal static NativeFileRef* ResetHandle(NativeFileRef* a)
	{
		*((AtlasSource**)(a)) = ((AtlasSource*)(((void*)(0))));
		return a;
	}
	/// <summary>
	/// Reads the raw pointer out of assign and lets AssignEcho store it into a; assign itself is
	/// left unchanged.
	/// </summary>
	internal static NativeFileRef* AssignHandle(NativeFileRef* a, NativeFileRef* assign)
	{
		AssignEcho(((Echo*)(a)), *((AtlasSource**)(assign)));
		return a;
	}
	internal static AtlasSource* GetFuPointer(NativeBlock110* a)
	{
		return *((AtlasSource**)(a));
	}
	internal static CMeshNew* GetMeshNewPointer(Opal* a)
	{
		return *((CMeshNew**)(a));
	}
	/// <summary>
	/// Treats the first 8 bytes of the block as the array base address and steps 8 bytes per
	/// element; for example, pos = 3 yields base + 24. No bounds check is made against any element
	/// count.
	/// </summary>
	internal static NativeBlock118Item* OffsetAxyPointer(NativeBlock118* a, UInt32 pos)
	{
		return ((NativeBlock118Item*)(((((UInt64)pos) * ((UInt64)8)) + *((UInt64*)(a)))
			));
	}
	internal static NativeBlock119Item* OffsetAyaPointer(NativeBlock119* a, UInt32 pos)
	{
		return ((NativeBlock119Item*)(((((UInt64)pos) * ((UInt64)8)) + *((UInt64*)(a)))
			));
	}
	internal static void ReleaseAybHandle(ResourceMeshHandle* a)
	{
		ReleaseTarn(((Tarn*)(a)));
	}
	internal static CResourceMesh* GetResourceMeshPointer(ResourceMeshPtr* a)
	{
		return *((CResourceMesh**)(a));
	}
	internal static CResourceMeshBatch* GetResourceMeshBatchPointer(Urn* a)
	{
		return *((CResourceMeshBatch**)(a));
	}
	internal static CResourceMeshBatch_Skinned* GetSkinnedMeshBatchPointer(Vine* a)
	{
		return *((CResourceMeshBatch_Skinned**)(a));
	}
	internal static void ReleaseAxuHandle(OvenMeshConfigRef* a)
	{
		ReleasePoppy(((Poppy*)(a)));
	}
	internal static OvenMeshConfigRef* AssignAxuHandle(OvenMeshConfigRef* a, OvenMeshConfigRef* assign)
	{
		AssignPoppy(((Poppy*)(a)), *((COvenBakeConfig_Mesh**)(assign)));
		return a;
	}
	internal static COvenBakeConfig_Mesh* GetOvenMeshConfigPointer(Poppy* a)
	{
		return *((COvenBakeConfig_Mesh**)(a));
	}
	internal static void ReleaseAygHandle(EditorMeshDataRef* a)
	{
		ReleaseGarnet(((Garnet*)(a)));
	}
	internal static CNEdEditorMesh_Data* GetEditorMeshData(Garnet* a)
	{
		return *((CNEdEditorMesh_Data**)(a));
	}
	internal static void ReleaseAyiHandle(MeshImportOutRef* a)
	{
		ReleaseNettle(((Nettle*)(a)));
	}
	internal static CMeshImportOut* GetMeshImportOutPointer(Nettle* a)
	{
		return *((CMeshImportOut**)(a));
	}
	internal static Echo* ResetResourcePointer(Echo* a)
	{
		*((AtlasSource**)(a)) = ((AtlasSource*)(((void*)(0))));
		return a;
	}
	internal static AtlasSource* GetFuPointerAux(NativeBlock110* a)
	{
		return *((AtlasSource**)(a));
	}
	internal static NativeBlock118Item* GetAxyFromAyo(NativeHandle123* a)
	{
		return *((NativeBlock118Item**)(a));
	}
	internal static NativeBlock119Item* GetAyaFromAyp(NativeHandle124* a)
	{
		return *((NativeBlock119Item**)(a));
	}
	internal static CResourceMesh* GetResourceMeshFromAyq(Tarn* a)
	{
		return *((CResourceMesh**)(a));
	}
	internal static COvenBakeConfig_Mesh* GetOvenMeshConfigFromAyf(Poppy* a)
	{
		return *((COvenBakeConfig_Mesh**)(a));
	}
	/// <summary>
	/// Hands the new mesh pointer to AssignTarn on the handle, then returns the handle so calls can
	/// be chained.
	/// </summary>
	internal static ResourceMeshHandle* AssignResourceMesh(ResourceMeshHandle* a, CResourceMesh* assign)
	{
		AssignTarn(((Tarn*)(a)), assign);
		return a;
	}
	/// <summary>
	/// Returns b only when it is strictly smaller, so equal values return a. If either value is NaN
	/// the comparison is false and a is returned. For example, *a = 2 and *b = 1 return b, while *a
	/// = *b = 1 returns a.
	/// </summary>
	internal static float* MinFloatPointer(float* a, float* b)
	{
		float* f;
		if ((*b) < (*a))
		{
			f = b;
		}
		 else 
		{
			f = a;
		}
		return f;
	}
	/// <summary>
	/// Reads the base-object pointer from the first slot of ptr and resolves it against
	/// OvenMeshConfigHandler. The result is then cast to the oven mesh config type.
	/// </summary>
	internal static COvenBakeConfig_Mesh* ResolveOvenMeshConfig(AtlasSource* ptr)
	{
		return ((COvenBakeConfig_Mesh*)(ResolveBaseObject(*((CBaseObject**)(ptr)),
			OvenMeshConfigHandler)));
	}
	internal static bool IsNotMatched(NativeBlock049* a, NativeArray* b)
	{
		return !IsMatched(a, b);
	}
	/// <summary>
	/// Unwraps the handle to its stored Tarn pointer and calls the other ReleaseManagedResource
	/// overload, which takes that pointer.
	/// </summary>
	internal static void ReleaseManagedResource(CResourceManager* a, ResourceMeshHandle* resource)
	{
		ReleaseManagedResource(a, *((Tarn**)(resource)));
	}
	internal static void ReservedHookSeven()
	{
	}
	internal static void ReservedHookEight()
	{
	}
	internal static void ReservedHookNine()
	{
	}
	/// <summary>
	/// Swaps only the first pointer slot of each Echo, reinterpreted as a file-pack pointer; no
	/// reference counts are touched.
	/// </summary>
	internal static void SwapFilePackPointers(Echo* a, Echo* other)
	{
		CFilePack* b = *((CFilePack**)(a));
		*((CFilePack**)(a)) = *((CFilePack**)(other));
		*((CFilePack**)(other)) = b;
	}
	internal static void SwapResourceMeshPointers(Tarn* a, Tarn* other)
	{
		CResourceMesh* b = *((CResourceMesh**)(a));
		*((CResourceMesh**)(a)) = *((CResourceMesh**)(other));
		*((CResourceMesh**)(other)) = b;
	}
	internal static void SwapOvenMeshConfigPointers(Poppy* a, Poppy* other)
	{
		COvenBakeConfig_Mesh* b = *((COvenBakeConfig_Mesh**)(a));
		*((COvenBakeConfig_Mesh**)(a)) = *((COvenBakeConfig_Mesh**)(other));
		*((COvenBakeConfig_Mesh**)(other)) = b;
	}
	internal static CNEdEditorMesh_Data* GetEditorMeshDataFromPtr(AtlasSource* ptr)
	{
		return ((CNEdEditorMesh_Data*)(ResolveBaseObject(*((CBaseObject**)(ptr)),
			EditorMeshDataHandler)));
	}
	internal static void SwapFilePackPointerRefs(CFilePack** a, CFilePack** b)
	{
		CFilePack* f = *a;
		*a = *b;
		*b = f;
	}
	internal static void SwapResourceMeshPointerRefs(CResourceMesh** a, CResourceMesh** b)
	{
		CResourceMesh* f = *a;
		*a = *b;
		*b = f;
	}
	internal static void SwapOvenMeshConfigPointerRefs(COvenBakeConfig_Mesh** a, COvenBakeConfig_Mesh** b
		)
	{
		COvenBakeConfig_Mesh* f = *a;
		*a = *b;
		*b = f;
	}
	/// <summary>
	/// Releases the whole field-import description array through ReleaseFieldImportDescs.
	/// </summary>
	internal static void ReleaseAzfHandle(FieldImportDescArrayRef* a)
	{
		ReleaseFieldImportDescs(((NativeBlock017*)(a)));
	}
	internal static void DestroySFieldImportDesc(global::CachedSimImporter.SFieldImportDesc* a)
	{
		DisposeString(((CString*)(a)));
	}
	internal static void ReleaseAzoHandle(FieldDescArrayRef* a)
	{
		ReleaseFieldDescs(((NativeBlock016*)(a)));
	}
	internal static void ReleaseAzpHandle(ReadCacheArrayRef* a)
	{
		ReleaseReadCaches(((NativeBlock018*)(a)));
	}
	/// <summary>
	/// The progress total is frameCount * 0.01, so 200 frames give 2. The window is created before
	/// ImportCachedSimFrames and hidden after it. The import's own bool result is returned, unlike
	/// the list importers, which always return true.
	/// </summary>
	internal static bool ImportAssetsWithFrameProgress(global::System.Collections.Generic.List<
		string> objs, string dest, global::System.Windows.Window w, int frameCount, 
		global::System.Collections.Generic.List<string> fieldNames, global::System.Collections.Generic.List
		<bool> fieldLowPs)
	{
		global::HHTools.ImportAssetProgression.CreateAndInitialize((((
			int)frameCount) * 0.01f));
		bool a = ImportCachedSimFrames(objs, dest, w, frameCount, fieldNames, fieldLowPs);
		global::HHTools.ImportAssetProgression.HideAndDestroy();
		return a;
	}
	internal static void ReleaseGdHandle(BufferRef* a)
	{
		ReleaseQuill(((Quill*)(a)));
	}
	internal static CRefCountedMemoryBuffer* GetRefCountedBufferPointer(Quill* a)
	{
		return *((CRefCountedMemoryBuffer**)(a));
	}
	/// <summary>
	/// Field import descriptors are 16 bytes each, so pos = 2 addresses base + 32. The base address
	/// is read from the first 8 bytes of the block.
	/// </summary>
	internal static global::CachedSimImporter.SFieldImportDesc* GetFieldImportDescAt(NativeBlock017* a
		, UInt32 pos)
	{
		return ((global::CachedSimImporter.SFieldImportDesc*)(((((UInt64)pos) * (
			(UInt64)16)) + *((UInt64*)(a)))));
	}
	internal static CFileStream* GetFileStreamPointer(Flint* a)
	{
		return *((CFileStream**)(a));
	}
	internal static void ReleaseAzgHandle(NativeTagA* a)
	{
	}
	internal static void ReleaseAzhHandle(NativeTagB* a)
	{
	}
	internal static void ReleaseAziHandle(NativeTagC* a)
	{
	}
	internal static global::CachedSimImporter.SFieldImportDesc* GetFieldImportDescFromAzn(
		NativeHandle26* a)
	{
		return *((global::CachedSimImporter.SFieldImportDesc**)(a))
			;
	}
	/// <summary>
	/// A zero stored pointer makes this a no-op. Otherwise the buffer is given back through
	/// CommitMemoryRegion and the slot is zeroed, so a second call does nothing. The same pattern
	/// is used by the other Release…Buffer helpers below.
	/// </summary>
	internal static void ReleaseAznBuffer(NativeHandle26* a)
	{
		UInt64 b = ((UInt64)(*((void**)(a))));
		if (b != ((UInt64)0))
		{
			CommitMemoryRegion(((void*)(b)), global::PopcornFX.Mem.EOrigin.Engine_Default);
			*((UInt64*)(a)) = ((UInt64)0);
		}
	}
	/// <summary>
	/// Releases one element by passing index as the start and index + 1 as the end to the
	/// three-argument overload.
	/// </summary>
	internal static void ReleaseAzfRange(NativeBlock017* a, UInt32 index)
	{
		ReleaseAzfRange(a, index, index + ((UInt32)1));
	}
	/// <summary>
	/// Writes the 32-bit guid into the first 4 bytes of the chunk item.
	/// </summary>
	internal static void SetGuidValue(ChunkItem* a, Int32 guid)
	{
		*((int*)(a)) = guid;
	}
	internal static void ReleaseAzrBuffer(NativeHandle25* a)
	{
		UInt64 b = ((UInt64)(*((void**)(a))));
		if (b != ((UInt64)0))
		{
			CommitMemoryRegion(((void*)(b)), global::PopcornFX.Mem.EOrigin.Engine_Default);
			*((UInt64*)(a)) = ((UInt64)0);
		}
	}
	internal static void ReleaseAzsBuffer(NativeHandle27* a)
	{
		UInt64 b = ((UInt64)(*((void**)(a))));
		if (b != ((UInt64)0))
		{
			CommitMemoryRegion(((void*)(b)), global::PopcornFX.Mem.EOrigin.Engine_Default);
			*((UInt64*)(a)) = ((UInt64)0);
		}
	}
	/// <summary>
	/// Rounds up to the next multiple of 16 by adding 15 and clearing the low four bits: 0 stays 0,
	/// 16 stays 16, and 17 becomes 32. The math is done in 64 bits and then truncated, so inputs
	/// above 4294967280 round to 2^32, which the cast turns into 0.
	/// </summary>
	internal static UInt32 AlignToSixteen(UInt32 ptr)
	{
		return ((UInt32)((((UInt64)ptr) + ((UInt64)15)) & ((UInt64)(~((UInt64)
			15))))
			);
	}
	internal static void ReservedHookTen()
	{
	}
	internal static void ReservedHookEleven()
	{
	}
	internal static void ReservedHookTwelve()
	{
	}
	internal static global::CachedSimImporter.SFieldImportDesc* GetFieldImportDescHead(NativeHandle26*
		 a)
	{
		return *((global::CachedSimImporter.SFieldImportDesc**)(a))
			;
	}
	internal static global::CachedSimImporter.SFieldDesc* GetFieldDescFromAzr(
		NativeHandle25* a)
	{
		return *((global::CachedSimImporter.SFieldDesc**)(a));
	}
	internal static global::CachedSimImporter.SFieldDesc* GetFieldDescHead(
		NativeHandle25* a)
	{
		return *((global::CachedSimImporter.SFieldDesc**)(a));
	}
	internal static global::CachedSimImporter.SFieldReadCache* GetReadCacheFromAzs(NativeHandle27
		* a)
	{
		return *((global::CachedSimImporter.SFieldReadCache**)(a));
	}
	/// <summary>
	/// Computes a capacity from the request and resizes to it only when that capacity covers
	/// wishedSize. When it does not, false is returned and the buffer is left untouched. The other
	/// Ensure…BufferSize helpers follow the same rule.
	/// </summary>
	internal static bool EnsureAznBufferSize(NativeHandle26* a, UInt32 wishedSize)
	{
		UInt32 b = ComputeCapacity(wishedSize);
		if (b >= wishedSize)
		{
			return ResizeFieldImportDescBuffer(a, b);
		}
		return false;
	}
	/// <summary>
	/// Takes the descriptor array base from the first slot and destroys the elements between start
	/// and end.
	/// </summary>
	internal static void ReleaseAzfRangeOp(NativeBlock017* a, UInt32 start, UInt32 end)
	{
		DestroyFieldImportDescRange(*((global::CachedSimImporter.SFieldImportDesc**)(a)), start, end);
	}
	/// <summary>
	/// Reinterprets the int bits as unsigned, so -1 becomes 4294967295.
	/// </summary>
	internal static UInt32 ReadIntAsUint(int* value)
	{
		return ((UInt32)(*value));
	}
	internal static void ReleaseAzoRange(NativeBlock016* a, UInt32 start, UInt32 end)
	{
		DestroyFieldDescRange(*((void**)(a)), start, end);
	}
	internal static bool EnsureAzsBufferSize(NativeHandle27* a, UInt32 wishedSize)
	{
		UInt32 b = ComputeCapacity(wishedSize);
		if (b >= wishedSize)
		{
			return ResizeReadCacheBuffer(a, b);
		}
		return false;
	}
	internal static void ReleaseAzpRange(NativeBlock018* a, UInt32 start, UInt32 end)
	{
		DestroyReadCacheRange(*((global::CachedSimImporter.SFieldReadCache**)(a)), start, end);
	}
	internal static void ReleaseAzvHandle(NativeBlock014* a)
	{
		ReleaseBabBuffer(((NativeHandle20*)(a)));
	}
	internal static void ReservedRangeHook(byte* data, UInt32 start, UInt32 end)
	{
	}
	/// <summary>
	/// Copies count * 16 bytes, matching the descriptor stride used by GetFieldImportDescAt. The
	/// 64-bit product is cast to UInt32.
	/// </summary>
	internal static void CopyFieldImportDescs(global::CachedSimImporter.SFieldImportDesc
		* dst, global::CachedSimImporter.SFieldImportDesc* src, UInt32 count)
	{
		CopyMemoryBlock(((void*)(dst)), ((void*)(src)), ((UInt32)(count * ((UInt64)16))));
	}
	internal static void ReleaseBabBuffer(NativeHandle20* a)
	{
		UInt64 b = ((UInt64)(*((void**)(a))));
		if (b != ((UInt64)0))
		{
			CommitMemoryRegion(((void*)(b)), global::PopcornFX.Mem.EOrigin.Engine_Default);
			*((UInt64*)(a)) = ((UInt64)0);
		}
	}
	internal static void ReleaseBacBuffer(Yarrow* a)
	{
		UInt64 b = ((UInt64)(*((void**)(a))));
		if (b != ((UInt64)0))
		{
			CommitMemoryRegion(((void*)(b)), global::PopcornFX.Mem.EOrigin.Engine_Default);
			*((UInt64*)(a)) = ((UInt64)0);
		}
	}
	/// <summary>
	/// For a non-null pointer, nulls the first pointer slot of the string storage in place and
	/// returns that same address; for null, returns null. The finally block deletes the storage
	/// only if the try body did not finish, meaning flag o never became true.
	/// </summary>
	internal static CString* MoveCStringOrNull(CString* @object)
	{
		CString* a;
		CString* b;
		CMemSpecializer* f = ((CMemSpecializer*)(4294967295L));
		b = @object;
		bool o = false;
		try
		{
			if (@object != null)
			{
				*((CString**)(@object)) = ((CString*)(((void*)(0))));
				a = @object;
			}
			else
			{
				a = ((CString*)(((void*)(0))));
			}
			o = true;
		}
		finally {
			if (!o)
			{
				delete(((void*)(b)), f, ((void*)(@object)));
			}
		}
		return a;
	}
	internal static void DestroyFieldImportDesc(global::CachedSimImporter.SFieldImportDesc
		* @object)
	{
		DisposeString(((CString*)(@object)));
	}
	internal static void DestroyFieldDesc(global::CachedSimImporter.SFieldDesc* @object
		)
	{
		DisposeString(((CString*)(@object)));
	}
	/// <summary>
	/// A read cache begins with a buffer handle, so destroying it just releases that buffer through
	/// ReleaseBabBuffer.
	/// </summary>
	internal static void DestroyReadCache(global::CachedSimImporter.SFieldReadCache
		* @object)
	{
		ReleaseBabBuffer(((NativeHandle20*)(@object)));
	}
	internal static void* DestroyFieldImportDescFree(global::CachedSimImporter.SFieldImportDesc
		* a, UInt32 A_0)
	{
		DisposeString(((CString*)(a)));
		if (((A_0 & ((UInt32)1)) != 0))
		{
			delete(((void*)(a)));
		}
		return a;
	}
	internal static void* DestroyFieldDescFree(global::CachedSimImporter.SFieldDesc* a, UInt32
		 A_0)
	{
		DisposeString(((CString*)(a)));
		if (((A_0 & ((UInt32)1)) != 0))
		{
			delete(((void*)(a)));
		}
		return a;
	}
	/// <summary>
	/// Releases the cache's leading buffer, then deletes the cache itself only when bit 0 of A_0 is
	/// set. The same address is returned.
	/// </summary>
	internal static void* DestroyReadCacheFree(global::CachedSimImporter.SFieldReadCache
		* a, UInt32 A_0)
	{
		ReleaseBabBuffer(((NativeHandle20*)(a)));
		if (((A_0 & ((UInt32)1)) != 0))
		{
			delete(((void*)(a)));
		}
		return a;
	}
	internal static void DestroyFieldDescShort(global::CachedSimImporter.SFieldDesc* a)
	{
		DisposeString(((CString*)(a)));
	}
	internal static void DestroyReadCacheShort(global::CachedSimImporter.SFieldReadCache
		* a)
	{
		ReleaseBabBuffer(((NativeHandle20*)(a)));
	}
	internal static byte* GetBacBytePointer(Yarrow* a)
	{
		return ((byte*)(*((void**)(a))));
	}
	internal static void ReleaseBabRange(NativeHandle20* a, UInt32 start, UInt32 end)
	{
	}
	internal static void ReservedHookThirteen(NativeValue* a)
	{
	}
	internal static void ReservedHookFourteen(Birch* a)
	{
	}
	/// <summary>
	/// Same flow as ImportAssetsWithProgress, with a count * 0.01 progress total, but each path
	/// goes through ImportAssetSimple.
	/// </summary>
	internal static bool ImportAssetsWithProgressSimple(global::System.Collections.Generic.List<
		string> objs)
	{
		if (objs.Count == ((int)0))
		{
			return true;
		}
		global::HHTools.ImportAssetProgression.CreateAndInitialize((((
			int)(objs.Count)) * 0.01f));
		int a = ((int)0);
		if (a < objs.Count)
		{
			do
			{
				ImportAssetSimple(objs[a]);
				a = (a + ((int)1));
			}
			while (a < objs.Count);
		}
		global::HHTools.ImportAssetProgression.HideAndDestroy();
		return true;
	}
	internal static void ReservedHookFifteen()
	{
	}
	internal static void ReservedHookSixteen()
	{
	}
	internal static void ReservedHookSeventeen()
	{
	}
	internal static void ReservedHookEighteen()
	{
	}
	internal static void ReservedHookNineteen()
	{
	}
	internal static void ReservedHookTwenty()
	{
	}
	/// <summary>
	/// The directory-walker visit callback has an empty body, so visiting a file has no effect
	/// here.
	/// </summary>
	internal static void OnFileWalkVisit(CFileDirectoryWalker* a, CFilePack* 
		pack, sbyte* fullPath, UInt32 fileFirstCharPos)
	{
	}
	/// <summary>
	/// Always returns false, so a walker that consults this never skips a directory.
	/// </summary>
	internal static bool ShouldSkipDirectory(CFileDirectoryWalker* a, CFilePack* 
		pack, sbyte* fullPath, UInt32 directoryFirstCharPos)
	{
		return false;
	}
	internal static void ReleaseSmHandle(FileItemArrayRef* a)
	{
		ReleaseFileItemArray(((NativeBlock107*)(a)));
	}
	/// <summary>
	/// Returns IgnoreNone for every pack path and file path; neither argument is inspected.
	/// </summary>
	internal static global::HHBridge.EIgnoreLevel ResolveIgnoreLevel(CString* packPath, sbyte* 
		path)
	{
		return global::HHBridge.EIgnoreLevel.IgnoreNone
			;
	}
	internal static void ReleaseBecHandle(InclMatchArrayRef* a)
	{
		ReleaseInclMatchArray(((NativeBlock020*)(a)));
	}
	internal static void ReservedHookTwentyOne(CharArray* a)
	{
	}
	/// <summary>
	/// File item references are stored 8 bytes apart, starting at the base address held in the
	/// first slot of the array.
	/// </summary>
	internal static FileItemRef* GetAbmAtIndex(NativeBlock107* a, UInt32 pos)
	{
		return ((FileItemRef*)(((((UInt64)pos) * ((UInt64)8)) + *((UInt64*)(a))
			)));
	}
	internal static void ReleaseAbmHandle(FileItemRef* a)
	{
		ReleaseKelp(((Kelp*)(a)));
	}
	internal static global::HHBridge.CEdFileItem* GetCEdFileItem(Kelp* a)
	{
		return *((global::HHBridge.CEdFileItem**)(a));
	}
	internal static global::HHBridge.CEdFileItem* GetCEdFileItemAlt(Kelp* a)
	{
		return *((global::HHBridge.CEdFileItem**)(a))
			;
	}
	/// <summary>
	/// Include-match entries use a 16-byte stride from the array base.
	/// </summary>
	internal static global::HHBridge.CPopulateRegistryFileFilter.SInclMatch* GetInclMatchAt
		(NativeBlock020* a, UInt32 pos)
	{
		return ((global::HHBridge.CPopulateRegistryFileFilter.SInclMatch*)(((((UInt64
			)pos) * ((UInt64)16)) + *((UInt64*)(a)))));
	}
	/// <summary>
	/// Byte-sized stride: index n addresses base + n.
	/// </summary>
	internal static sbyte* GetCharAt(CharArray* a, UInt32 index)
	{
		return ((sbyte*)(((((UInt64)index) * ((UInt64)1)) + *((UInt64*)(
			a)))));
	}
	internal static FileItemRef* GetAbmFromYx(NativeHandle113* a)
	{
		return *((FileItemRef**)(a));
	}
	internal static global::PopcornFX.detail.GenericClass* GetGenericClass(global::PopcornFX.detail.GenericClassRef* 
		a)
	{
		return *((global::PopcornFX.detail.GenericClass**)(a));
	}
	internal static global::HHBridge.CPopulateRegistryFileFilter.SInclMatch* GetInclMatchFromBeo(
		NativeHandle29* a)
	{
		return *((global::HHBridge.CPopulateRegistryFileFilter.SInclMatch**)(a))
			;
	}
	internal static void ReleaseYxBuffer(NativeHandle113* a)
	{
		UInt64 b = ((UInt64)(*((void**)(a))));
		if (b != ((UInt64)0))
		{
			CommitMemoryRegion(((void*)(b)), global::PopcornFX.Mem.EOrigin.Engine_Default);
			*((UInt64*)(a)) = ((UInt64)0);
		}
	}
	internal static void ReleaseBeoBuffer(NativeHandle29* a)
	{
		UInt64 b = ((UInt64)(*((void**)(a))));
		if (b != ((UInt64)0))
		{
			CommitMemoryRegion(((void*)(b)), global::PopcornFX.Mem.EOrigin.Engine_Default);
			*((UInt64*)(a)) = ((UInt64)0);
		}
	}
	internal static void ReservedHookTwentyTwo()
	{
	}
	internal static void ReservedHookTwentyThree()
	{
	}
	internal static void ReservedHookTwentyFour()
	{
	}
	internal static bool EnsureYxBufferSize(NativeHandle113* a, UInt32 wishedSize)
	{
		UInt32 b = ComputeCapacity(wishedSize);
		if (b >= wishedSize)
		{
			return ResizeFileItemBuffer(a, b);
		}
		return false;
	}
	internal static void ReleaseSmRange(NativeBlock107* a, UInt32 start, UInt32 end)
	{
		DestroyFileItemRange(*((FileItemRef**)(a)), start, end);
	}
	internal static bool EnsureBeoBufferSize(NativeHandle29* a, UInt32 wishedSize)
	{
		UInt32 b = ComputeCapacity(wishedSize);
		if (b >= wishedSize)
		{
			return ResizeInclMatchBuffer(a, b);
		}
		return false;
	}
	internal static void ReleaseBehRange(NativeBlock020* a, UInt32 start, UInt32 end)
	{
		DestroyInclMatchRange(*((global::HHBridge.CPopulateRegistryFileFilter.SInclMatch**)(a)), start, end);
	}
	/// <summary>
	/// Follows the same guarded pattern as MoveCStringOrNull. A non-null destination is filled by
	/// ConstructInclMatch from copy and the result is returned; a null destination yields null. The
	/// destination is deleted only if the try body fails to complete.
	/// </summary>
	internal static global::HHBridge.CPopulateRegistryFileFilter.SInclMatch* CloneInclMatch
		(global::HHBridge.CPopulateRegistryFileFilter.SInclMatch* @object, 
		global::HHBridge.CPopulateRegistryFileFilter.SInclMatch* copy)
	{
		global::HHBridge.CPopulateRegistryFileFilter.SInclMatch* a;
		global::HHBridge.CPopulateRegistryFileFilter.SInclMatch* b;
		CMemSpecializer* f = ((CMemSpecializer*)(4294967295L));
		b = @object;
		bool o = false;
		try
		{
			if (@object != null)
			{
				a = ConstructInclMatch(@object, copy);
			}
			else
			{
				a = ((global::HHBridge.CPopulateRegistryFileFilter.SInclMatch*)(((
					void*)(0))));
			}
			o = true;
		}
		finally {
			if (!o)
			{
				delete(((void*)(b)), f, ((void*)(@object)));
			}
		}
		return a;
	}
	/// <summary>
	/// Returns its argument unchanged.
	/// </summary>
	internal static global::HHBridge.CPopulateRegistryFileFilter* IdentityFilter
		(global::HHBridge.CPopulateRegistryFileFilter* input)
	{
		return input;
	}
	internal static void ReleaseAbmObject(FileItemRef* @object)
	{
		ReleaseKelp(((Kelp*)(@object)));
	}
	/// <summary>
	/// Releases the file item's Kelp reference, then deletes the item when bit 0 of A_0 is set.
	/// </summary>
	internal static void* DestroyAbmFree(FileItemRef* a, UInt32 A_0)
	{
		ReleaseKelp(((Kelp*)(a)));
		if (((A_0 & ((UInt32)1)) != 0))
		{
			delete(((void*)(a)));
		}
		return a;
	}
	internal static double GetDoubleFromAlh(Birch* a)
	{
		return ReadBirchValue(a);
	}
	internal static CStringContainer* GetStringContainer(Ledge* a)
	{
		return *((CStringContainer**)(a));
	}
	/// <summary>
	/// Clears the sign bit of the stored int and keeps the low 31 bits, so -1 reads as 2147483647
	/// and 5 stays 5.
	/// </summary>
	internal static UInt32 GetLzIndexMasked(NativeBlock073* a)
	{
		return ((UInt32)((*((int*)(a))) & global::System.Int32.MaxValue));
	}
	internal static UInt32 GetRkIndexMasked(IndexedBlock* a)
	{
		return ((UInt32)((*((int*)(a))) & global::System.Int32.MaxValue));
	}
	internal static void ReservedHookTwentyFive()
	{
	}
	internal static void ReservedHookTwentySix()
	{
	}
	internal static void ReservedHookTwentySeven()
	{
	}
	/// <summary>
	/// Returns the same ResourceManagerInstance as GetResourceManager.
	/// </summary>
	internal static CResourceManager* GetActiveResourceManager()
	{
		return ResourceManagerInstance;
	}
	/// <summary>
	/// Stores the four floats into the storage pointed to by b with a 0 offset argument, and
	/// returns the destination.
	/// </summary>
	internal static Float4Storage* AssignFloat4ToCk(global::PopcornFX.SIMD_SSE.Float4* a, Float4Storage* 
		b)
	{
		StoreFloat4Block(a, ((void*)(b)), ((UInt32)0));
		return b;
	}
	internal static void* AllocateRaw(UInt32 bc)
	{
		return ReserveMemoryRegion(bc, ((UInt32)0), global::PopcornFX.Mem.EOrigin.Engine_Default_X);
	}
	internal static void ReleaseGoHandle(ImageRefHolder* a)
	{
		ReleaseMoss(((Moss*)(a)));
	}
	internal static global::System.Windows.Media.Imaging.BitmapSource LoadBitmapFromPath
		(string path, bool reload)
	{
		return LoadBitmap(path, reload);
	}
	internal static global::PopcornFX.CornerMapper.TCorners* IdentityCorners(global::PopcornFX.CornerMapper.TCorners* a)
	{
		return a;
	}
	internal static void ReleaseOzHandle(RectangleListHolder* a)
	{
		ReleasePeat(((Peat*)(a)));
	}
	/// <summary>
	/// Same batching as ImportAssetsWithProgress, with a count * 0.01 total and an early true on an
	/// empty list, but each path goes through ImportImage.
	/// </summary>
	internal static bool ImportImagesWithProgress(global::System.Collections.Generic.List<
		string> objs)
	{
		if (objs.Count == ((int)0))
		{
			return true;
		}
		global::HHTools.ImportAssetProgression.CreateAndInitialize((((
			int)(objs.Count)) * 0.01f));
		int a = ((int)0);
		if (a < objs.Count)
		{
			do
			{
				ImportImage(objs[a]);
				a = (a + ((int)1));
			}
			while (a < objs.Count);
		}
		global::HHTools.ImportAssetProgression.HideAndDestroy();
		return true;
	}
	/// <summary>
	/// Reinterprets the vector storage as its float array without copying.
	/// </summary>
	internal static float* GetFloatPointerBv(FloatVector* a)
	{
		return ((float*)(a));
	}
	internal static float* GetFloatPointerBvAlt(FloatVector* a)
	{
		return ((float*)(a));
	}
	internal static UInt32* GetUintPointerCn(UintVector* a)
	{
		return ((UInt32*)(a));
	}
	/// <summary>
	/// ScaleInto writes the scaled result into b, which is then returned so the output can be used
	/// inline.
	/// </summary>
	internal static WnHandle* ScaleVector(VectorScaler* a, WnHandle* b, UInt32 scalar)
	{
		ScaleInto(a, b, scalar);
		return b;
	}
	internal static UInt32* GetUintPointerVu(UintVectorView* a)
	{
		return ((UInt32*)(a));
	}
	internal static UintVector* GetCnFromVu(UintVectorView* a)
	{
		return ((UintVector*)(a));
	}
	internal static void ReservedHookTwentyEight(NativeTagD* a)
	{
	}
	internal static void ReservedHookTwentyNine(NativeTagE* a)
	{
	}
	internal static CImageFrame* GetImageFrame(NativeBlock032* a)
	{
		return *((CImageFrame**)(a));
	}
	internal static BufferRef* AssignGdHandle(BufferRef* a, BufferRef* assign)
	{
		AssignQuill(((Quill*)(a)), *((CRefCountedMemoryBuffer**)(assign)));
		return a;
	}
	internal static CImageMap* GetImageMap(NativeBlock033* a)
	{
		return *((CImageMap**)(a));
	}
	internal static ResourceRefA* AssignImage(ResourceRefA* a, CImage* assign)
	{
		AssignMoss(((Moss*)(a)), assign);
		return a;
	}
	internal static CParticleSamplerDescriptor* GetSamplerDescriptor(Loam* a)
	{
		return *((CParticleSamplerDescriptor**)(a))
			;
	}
	internal static void ReleaseBgjHandle(ParticlePageRef* a)
	{
		ReleaseHeron(((Heron*)(a)));
	}
	internal static void ReleaseOzRef(RectangleListRef* a)
	{
		ReleasePeat(((Peat*)(a)));
	}
	internal static CImage* GetImage(ImageHandle* a)
	{
		return *((CImage**)(a));
	}
	/// <summary>
	/// Nulls the turbulence descriptor pointer without releasing it; ReleaseBgtHandle is the path
	/// that goes through ReleaseMesa.
	/// </summary>
	internal static SamplerRef* ResetBgsPointer(SamplerRef* a)
	{
		*((CParticleSamplerDescriptor_Turbulence**)(a)) = ((CParticleSamplerDescriptor_Turbulence*)(((
			void*)(0))));
		return a;
	}
	internal static void ReleaseBgtHandle(SamplerRef* a)
	{
		ReleaseMesa(((Mesa*)(a)));
	}
	internal static SamplerRef* AssignTurbulence(SamplerRef* a, CParticleSamplerDescriptor_Turbulence
		* assign)
	{
		AssignMesa(((Mesa*)(a)), assign);
		return a;
	}
	internal static CParticleSamplerDescriptor_Turbulence* GetTurbulence(Mesa*
		 a)
	{
		return *((CParticleSamplerDescriptor_Turbulence**)(a));
	}
	internal static void ReservedHookThirty(FileRefArray* a)
	{
	}
	internal static void ReleaseBgwHandle(TextureFileRef* a)
	{
		ReleaseRapids(((Rapids*)(a)));
	}
	internal static CTextureVirtualData_File* GetTextureFile(Rapids* a)
	{
		return *((CTextureVirtualData_File**)(a))
			;
	}
	internal static void ReleaseBgyHandle(TextureImageRef* a)
	{
		ReleaseSpire(((Spire*)(a)));
	}
	internal static TextureImageRef* AssignTextureImage(TextureImageRef* a, CTextureVirtualData_Image* assign
		)
	{
		AssignSpire(((Spire*)(a)), assign);
		return a;
	}
	internal static CTextureVirtualData_Image* GetTextureImage(Spire* a)
	{
		return *((CTextureVirtualData_Image**)(a))
			;
	}
	internal static void ReleaseBgzHandle(AtlasConfigRef* a)
	{
		ReleaseReed(((Reed*)(a)));
	}
	internal static AtlasConfigRef* AssignAtlasConfig(AtlasConfigRef* a, AtlasConfigRef* assign)
	{
		AssignReed(((Reed*)(a)), *((COvenBakeConfig_TextureAtlas**)(assign)));
		return a;
	}
	internal static COvenBakeConfig_TextureAtlas* GetAtlasConfig(Reed* a)
	{
		return *((COvenBakeConfig_TextureAtlas**)(a))
			;
	}
	internal static CImageFrame* GetBheFrame(NativeHandle41* a)
	{
		return *((CImageFrame**)(a));
	}
	internal static CRefCountedMemoryBuffer* GetRefCountedBuffer(Quill* a)
	{
		return *((CRefCountedMemoryBuffer**)(a));
	}
	internal static CImageMap* GetImageMapFromBhf(NativeHandle42* a)
	{
		return *((CImageMap**)(a));
	}
	/// <summary>
	/// Reads the CImage pointer stored in assign and passes it to AssignMoss on a. The other
	/// overload takes the image pointer directly.
	/// </summary>
	internal static ResourceRefA* AssignImage(ResourceRefA* a, ResourceRefA* assign)
	{
		AssignMoss(((Moss*)(a)), *((CImage**)(assign)));
		return a;
	}
	internal static SParticleStreamField* GetParticleField(StreamFieldRef* a)
	{
		return *((SParticleStreamField**)(a));
	}
	internal static CParticlePage* GetParticlePage(Heron* a)
	{
		return *((CParticlePage**)(a));
	}
	/// <summary>
	/// Copies the rectangle-list pointer from assign into a through AssignPeat, and returns a.
	/// </summary>
	internal static RectangleListRef* AssignOzHandle(RectangleListRef* a, RectangleListRef* assign)
	{
		AssignPeat(((Peat*)(a)), *((CRectangleList**)(assign)));
		return a;
	}
	internal static Mesa* ResetBgtPointer(Mesa* a)
	{
		*((CParticleSamplerDescriptor_Turbulence**)(a)) = ((CParticleSamplerDescriptor_Turbulence*)(((
			void*)(0))));
		return a;
	}
	/// <summary>
	/// File references are 8 bytes apart, so index 4 addresses base + 32, with the base address
	/// taken from the first slot of the array.
	/// </summary>
	internal static NativeFileRef* GetFqAtIndex(FileRefArray* a, UInt32 index)
	{
		return ((NativeFileRef*)(((((UInt64)index) * ((UInt64)8)) + *((UInt64*)(
			a)))));
	}
}
