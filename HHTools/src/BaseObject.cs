/*
 * Keeps references to base objects as slash-separated paths, plus a list type that parses
 * brace-delimited text and a plain holder of thread and CPU settings. Setting a link's target path
 * splits it into file path, object name and optional field name. The path-taking constructors then
 * ask HHBaseObjectManager to load or create the object asynchronously, and OnObjectLoaded
 * subscribes to rename notifications from the object and its file. Those handlers rebuild the
 * target path from the new full name, so the link follows renames until Dispose removes the
 * subscriptions.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Windows;
using System.IO;
using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit.Document;
using HHTools.Utils;

namespace HHTools
{
	public class HHBaseObjectLink : IDisposable
	{
		public string BaseObjectFile_Path { get; private set; }
		public string BaseObject_Name { get; private set; }
		public string TargetField_Name { get; private set; }
		/// <summary>
		/// A null field name means the last path segment had no dot, so the link names the object
		/// itself.
		/// </summary>
		public bool LinkToBaseClass { get { return TargetField_Name == null; } }
		string m_TargetPath;

		public override string ToString()
		{
			if (m_TargetPath != null) 
					return TargetPath;
			else return "null";
		}

		public string ShortPath(string filePath)
		{
			if (BaseObjectFile_Path == filePath)
			{
				// For an object in filePath, the file part becomes the $LOCAL$ prefix; "a/b/Obj.f"
				// with filePath "a/b" gives "$LOCAL$/Obj.f".
				string ret = "$LOCAL$/" + BaseObject_Name;
				if (!string.IsNullOrEmpty(TargetField_Name))
							ret += "." + TargetField_Name;
				return ret;
			}
			else return ToString();
		}

		public string TargetPath
		{
			get { return m_TargetPath; }
			private set 
			{
				m_TargetPath = value;
				BaseObjectFile_Path = FilePathFromFullName(TargetPath);
				// Example: "dir/sub/Obj.Field" gives file path "dir/sub", name "Obj" and field
				// "Field"; any text after a second dot is dropped. A path with no slash gives a
				// null file path, so BasebjectPath then returns null.
				string[] strArray = TargetPath.Split('/').Last().Split('.');
				BaseObject_Name = strArray[0];
				TargetField_Name = (strArray.Length > 1) ? strArray[1] : null;
			}
		}

		public string BasebjectPath()
		{
			if (string.IsNullOrEmpty(BaseObjectFile_Path) || string.IsNullOrEmpty(BaseObject_Name)) return null;
			return UTPath.Join(BaseObjectFile_Path, BaseObject_Name);
		}

		HHBaseObject _BaseObject;
		public HHBaseObject BaseObject
		{
			get
			{
				// Lookup order is the cached object, then the manager's shared dictionary (not
				// cached here), then the pending async result while a load is running; otherwise
				// null.
				if (_BaseObject != null) return _BaseObject;

				string FullPath = BasebjectPath();
				if (string.IsNullOrEmpty(FullPath))
					return null;

				if (HHBaseObjectManager.BaseObjects.ContainsKey(FullPath)) 
					return HHBaseObjectManager.BaseObjects[FullPath];

				if (_IsGettingBaseObject)
				{
					_BaseObject = _BaseObjectAsync.GetObject();
				}
				else
				{
					_BaseObject = null;
				}
				return _BaseObject;
			}
		}
		AsyncBaseObjectResult _BaseObjectAsync = new AsyncBaseObjectResult();
		private bool _IsGettingBaseObject = false;

		public HHBaseObjectLink()
		{
		}

		public HHBaseObjectLink(HHBaseObjectLink other) 
		{
			// An empty source path leaves this link blank, with no load requested and no
			// subscription made.
			if (string.IsNullOrEmpty(other.TargetPath)) return;
			TargetPath = other.TargetPath;
			_BaseObjectAsync.ObjectNotifier += OnObjectLoaded;
			_IsGettingBaseObject = true;
			HHBaseObjectManager.Instance.BaseObjectAndCreateIFN(BasebjectPath(), _BaseObjectAsync);
		}

		void OnObjectLoaded(AsyncBaseObjectResult res) 
		{
			_BaseObject = res.Object;
			if (_BaseObject != null)
			{
				_BaseObject.Notifiers += OnObjectRenamed;
				if (_BaseObject.File != null)
					_BaseObject.File.Notifiers += OnFileRenamed;
			}
			// With the flag cleared, later reads of BaseObject no longer consult the async result
			// and rely on the cached object.
			_IsGettingBaseObject = false;
		}
		
		public HHBaseObjectLink(string targetPath)
		{
			TargetPath = targetPath;
			_BaseObjectAsync.ObjectNotifier += OnObjectLoaded;
			_IsGettingBaseObject = true;
			HHBaseObjectManager.Instance.BaseObjectAndCreateIFN(BasebjectPath(), _BaseObjectAsync);
		}

		public void Dispose()
		{
			// Only the handlers added in OnObjectLoaded are removed here.
			if (_BaseObject != null)
			{
				_BaseObject.Notifiers -= OnObjectRenamed;
				if (_BaseObject.File != null)
					_BaseObject.File.Notifiers -= OnFileRenamed;
			}
		}

		bool OnFileRenamed(HHBaseObjectFile file)
		{
			// BaseObject returns the cached object set in OnObjectLoaded, and the field name is
			// carried over onto the renamed path.
			if (TargetField_Name != null) TargetPath = BaseObject.FullName + "." + TargetField_Name;
			else TargetPath = BaseObject.FullName;
			return true;
		}
		bool OnObjectRenamed(HHBaseObject obj)
		{
			if (TargetField_Name != null) TargetPath = obj.FullName + "." + TargetField_Name;
			else TargetPath = obj.FullName;
			return true;
		}
		public bool TargetOnSameFile(HHBaseObjectField field)
		{
			if (TargetPath == null || TargetPath.Length == 0)	return false;
			// field.ParentObject.File must be non-null when a target path is set.
			return BaseObjectFile_Path != null && field.ParentObject.File.Path == BaseObjectFile_Path;
		}

		public static string FilePathFromFullName(string fullName)
		{
			// Cuts at the last slash: "a/b/C.f" gives "a/b".
			if (fullName.IndexOf('/') == -1) return null;
			return fullName.Substring(0, fullName.LastIndexOf('/'));
		}
		public static string ObjectNameFromFullName(string fullName)
		{
			string[] strArray = fullName.Split('/').Last().Split('.');
			return strArray[0];
		}

		public override bool Equals(object obj)
		{
			HHBaseObjectLink lnk = obj as HHBaseObjectLink;
			if (lnk == null) return false;
			// Equality and hashing rest only on TargetPath, so two links with null paths are equal
			// and both hash to 0.
			if (TargetPath == null) return lnk.TargetPath == null;
			return TargetPath.Equals(lnk.TargetPath);
		}
		public override int GetHashCode()
		{
			if (TargetPath == null) return 0;
			return TargetPath.GetHashCode();
		}
	}

	public class HHBaseObjectVector<_Type> : List<_Type>
	{
		public HHBaseObjectVector()
		{
		}
		public HHBaseObjectVector(List<_Type> other)
		{
			AddRange(other);
		}
		public HHBaseObjectVector(HHBaseObjectVector<_Type> other)
		{
			AddRange(other);
		}
		public HHBaseObjectVector(int dimension)
		{
			// Fills with default values of _Type: 3 gives three zeros for int, or three nulls for
			// a reference type.
			AddRange(new _Type[dimension]);
		}

		public override string ToString()
		{
			string str = "Vector<" + typeof(_Type).ToString() + ">" + "[Count:" + Count.ToString() + "]";
			str += "{";
			bool First = true;
			foreach (_Type item in this)
			{
				if (!First) str +=";";
				else First = false;
				str += item.ToString();
			}
			str += "}";
			return str;
		}

		static HHBaseObjectVector<_Type> SubParse(string s, HHBaseObjectVector<object> a)
		{
			return null;
		}
		public static HHBaseObjectVector<HHBaseObjectVector<_Type>> ParseArray(string s)
		{
			HHBaseObjectVector<HHBaseObjectVector<_Type>> arrayVal = new HHBaseObjectVector<HHBaseObjectVector<_Type>>();
			int f = s.IndexOf('{');
			// Drops everything through the first open brace and the final character: "{{1;2}{3}}"
			// becomes "{1;2}{3}". The loop then takes each next brace pair as an inner list and
			// stops when no open brace remains or a close brace comes first.
			s = s.Substring(f + 1, s.Count() - f - 2);
			while (s.Count() != 0)
			{
				//extract first function
				int i = s.IndexOf('{');
				int j = s.IndexOf('}');
				if (i == -1 || j < i) break;

				string sub = s.Substring(i, j - i + 1);
				arrayVal.Add(ParseList(sub));
				s = s.Substring(j + 1);
			}
			return arrayVal;
		}
		public static HHBaseObjectVector<_Type> ParseList(string s)
		{
			int fIndex = s.IndexOf('{');
			// Applies the same trimming: "{1;;2}" becomes "1;;2". Empty pieces are skipped, and
			// each remaining piece is converted to _Type by GetNativeTypeValueFromString.
			s = s.Substring(fIndex + 1, s.Count() - fIndex - 2);
			//Trim params
			string[] spl = s.Split(';');

			HHBaseObjectVector<_Type> nll = new HHBaseObjectVector<_Type>();
			foreach (string str in spl)
			{
				if (!string.IsNullOrEmpty(str))
					nll.Add((_Type)HHBaseObjectField.GetNativeTypeValueFromString(str, typeof(_Type)));
			}
			return nll;
		}
	}

	/// <summary>
	/// Counts and feature values start at zero and every boolean switch starts true.
	/// </summary>
	public class HardwareFeatures
	{
		public bool Threads_Auto = true;
		public int Threads_MaxHWCount = 0;
		public bool Threads_Pinned = true;
		public bool Threads_UseHyperthreads = true;
		public int Threads_Count = 0;
		public int CPUFeatures_Supported = 0;
		public int CPUFeatures_Enabled = 0;

		public HardwareFeatures()
		{
		}
	}
}
