/*
 * Static helpers for a WPF editor. They round doubles to a fixed step, create and clear data
 * bindings in code, and build and split "class path" full names. They also pick unused numbered
 * names, merge XAML resource dictionaries from the application directory, search a folder tree for
 * a file, and look up localized strings. Localize only finds text once the dictionaries have been
 * merged into Application.Current's resources. In design mode the static constructor does that
 * merge itself through LoadFloatingResourcesForDesigner.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

using System.ComponentModel;
using System.Text;
using System.Management;

namespace HHTools.Utils
{
    public static class Tools
    {
        public const double RoundToFloatPrecisionValue = 0.0000001;

        /// <summary>
        /// Rounds values to 7th decimal place
        /// </summary>
        public static double RoundToFloatPrecision(double v)
        {
            // Divides by the 1e-7 step, adds 0.5 and floors, so halves round up to the next
            // multiple, e.g. 0.12345675 becomes 1234567.5 + 0.5 = 1234568, then 0.1234568.
            // Negative halves round toward positive infinity, and the product may still not be
            // exactly representable as a double.
            return Math.Floor(v / RoundToFloatPrecisionValue + 0.5) * RoundToFloatPrecisionValue;
        }

        static Tools()
        {
            // Resources are merged here only when the main window reports design mode; at run time
            // this constructor loads nothing.
            if(Application.Current != null && Application.Current.MainWindow != null && DesignerProperties.GetIsInDesignMode(Application.Current.MainWindow))
            {
                LoadFloatingResourcesForDesigner();
            }
        }

        /// <summary>
        /// Walks the tree depth first, writing one line per element: "|    " per indent level, then
        /// '+' if it has visual children or '|' if not, then the type and Name. For example, a Grid
        /// named root holding an unnamed, empty Border gives "+ System.Windows.Controls.Grid( root
        /// )" and then "|    | System.Windows.Controls.Border(  )".
        /// </summary>
        private static void BuildVisualTreeString(StringBuilder OutVisualTreeString, FrameworkElement InNode, int IndentLevel)
        {
            int ChildrenCount = VisualTreeHelper.GetChildrenCount(InNode);

            if (InNode != null)
            {
                int k;
                for (k = 0; k < IndentLevel; k++)
                {
                    OutVisualTreeString.Append("|    ");
                }
                char IsANode = (ChildrenCount > 0) ? '+' : '|';
                OutVisualTreeString.Append(IsANode);
                OutVisualTreeString.Append(" ");
                OutVisualTreeString.Append(InNode.GetType().ToString());
                OutVisualTreeString.Append("( ");
                OutVisualTreeString.Append(InNode.Name);
                OutVisualTreeString.Append(" )\n");
            }

            for(int i = 0; i < ChildrenCount; ++i)
            {
                // Children that are not FrameworkElements are skipped along with everything below
                // them.
                FrameworkElement ChildElement = VisualTreeHelper.GetChild(InNode, i) as FrameworkElement;
                if (ChildElement != null)
                    BuildVisualTreeString(OutVisualTreeString, ChildElement, IndentLevel + 1);
            }
        }

        public static void ClearBinding(
                                FrameworkElement    TargetElement,
                                DependencyProperty  TargetProperty
                                )
        {
            BindingOperations.ClearBinding(TargetElement, TargetProperty);
        }

        public static void CreateBinding(
                                FrameworkElement    TargetElement,
                                DependencyProperty  TargetProperty,
                                object              SourceObject,
                                string              SourcePropertyName
                                )
        {
            // Defaults to no converter and TwoWay mode.
            CreateBinding(TargetElement, TargetProperty, SourceObject, SourcePropertyName, null);
        }

        public static void CreateBinding(
                                FrameworkElement    TargetElement,
                                DependencyProperty  TargetProperty,
                                object              SourceObject,
                                string              SourcePropertyName,
                                IValueConverter     Converter
                                )
        {
            CreateBinding(TargetElement, TargetProperty, SourceObject, SourcePropertyName, Converter, BindingMode.TwoWay);
        }

        public static void CreateBinding(
                                FrameworkElement    TargetElement,
                                DependencyProperty  TargetProperty,
                                object              SourceObject,
                                string              SourcePropertyName,
                                IValueConverter     Converter,
                                BindingMode             mode
                                )
        {
            Binding binding = new Binding(SourcePropertyName);
            binding.Source = SourceObject;
            binding.Converter = Converter;
            binding.Mode = mode;
            // Exceptions thrown by the source property setter or the converter become validation
            // errors on the target instead of propagating.
            binding.ValidatesOnExceptions = true;
            TargetElement.SetBinding(TargetProperty, binding);
        }

        /// <summary>
        /// Unlike the overload above, Mode and ValidatesOnExceptions are left at Binding's
        /// defaults, so the direction comes from the target property's default binding mode.
        /// </summary>
        public static void CreateBinding(
                FrameworkElement    TargetElement,
                DependencyProperty  TargetProperty,
                object              SourceObject,
                string              SourcePropertyName,
                IValueConverter     Converter,
                object              ConverterParam
                )
        {
            Binding binding = new Binding(SourcePropertyName);
            binding.Source = SourceObject;
            binding.Converter = Converter;
            binding.ConverterParameter = ConverterParam;
            TargetElement.SetBinding(TargetProperty, binding);
        }


        /// <summary>
        /// Returns the text before the first space, e.g. "Actor /Game/A" gives "Actor". Throws if
        /// there is no space or the name starts with one.
        /// </summary>
        public static string GetClassNameFromFullName(string InFullName)
        {
            int SpaceIndex = InFullName.IndexOf(" ");
            if (SpaceIndex < 1)
            {
                throw new System.ArgumentException("Full name does not appear to contain an object class name");
            }
            return InFullName.Substring(0, SpaceIndex);
        }

        public static string GetPathFromFullName(string InFullName)
        {
            int SpaceIndex = InFullName.IndexOf(" ");
            if (SpaceIndex < 1)
            {
                throw new System.ArgumentException("Full name does not appear to contain an object class name");
            }
            // Takes everything after the first space, including any later spaces. A name ending in
            // its first space yields an empty path.
            int PathIndex = SpaceIndex + 1;
            int PathLength = (InFullName.Length - PathIndex);
            return InFullName.Substring(PathIndex, PathLength);
        }

        public static bool ListContainsString(string Token, ICollection<string> StringList, bool IgnoreCase)
        {
            foreach (string Str in StringList)
            {
                // String.Compare with a bool uses a culture-sensitive comparison, so matches
                // follow the current culture's rules.
                if (String.Compare(Token, Str, IgnoreCase) == 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Tries basename+firstTryId first, then basename+retryStartId, +1, and so on while the
        /// predicate reports the name as taken. With "Item", 1, 2 and Item1 and Item2 taken, the
        /// result is Item3. The loop only ends when the predicate returns false.
        /// </summary>
        public static string GetNextNumberedName(string basename, int firstTryId, int retryStartId, Func<string, bool> predicate)
        {
            int k = retryStartId;
            string nameToTry = basename + firstTryId;

            while (predicate(nameToTry))
            {
                nameToTry = basename + k++;
            }
            return nameToTry;
        }

        public static string GetNextNumberedPropertyName(string basename, string propertyName, HHBaseObjectArrayLink linkArray, int firstTryId = -1, int retryId = 0)
        {
            // A negative firstTryId means "use the link count": with three links the first
            // candidate is basename3, and retries run basename0, basename1, and so on.
            return Tools.GetNextNumberedName(basename, firstTryId < 0 ? linkArray.Count : firstTryId, retryId, name =>
            {
                foreach (HHBaseObjectLink link in linkArray)
                {
                    // A name counts as taken if any linked object's propertyName value equals it;
                    // links without an object are ignored.
                    if (link.BaseObject != null && link.BaseObject[propertyName].Value == name)
                        return true;
                }
                return false;
            });
        }

        public static string GetNextNumberedObjectName(HHBaseObjectFile f, string baseName)
        {
            // Uniqueness is checked against the exact Name of every object in f, trying baseName1,
            // then baseName2, baseName3 and so on.
            return Tools.GetNextNumberedName(baseName, 1, 2, name =>
            {
                return f.Objects.Find(o => o.Name == name) != null;
            });
        }


        /// <summary>
        /// Merges every *.INT.xaml under Editor/Config/Localized and then every *.xaml under
        /// Editor/Config/Resources into the application resources. For duplicate keys, later merged
        /// dictionaries win a lookup. The pack base URI points at the application directory so
        /// relative references inside the XAML resolve there.
        /// </summary>
        public static void LoadFloatingResourcesForDesigner()
        {
            string dataFilesPath = AppSettings.ApplicationDirectory;

            ParserContext xamlParserContext = new ParserContext();
            xamlParserContext.BaseUri = System.IO.Packaging.PackUriHelper.Create(new Uri(dataFilesPath));

            string dirLocalized = Path.Combine(AppSettings.ApplicationDirectory, @"Editor/Config/Localized/");

            if (Directory.Exists(dirLocalized))
            {
                foreach (string f in Directory.GetFiles(dirLocalized, "*.INT.xaml"))
                {
                    // Directory.GetFiles already returns paths that include the directory. When
                    // those are rooted, Path.Combine returns them unchanged.
                    string full = Path.Combine(dirLocalized, f);
                    try
                    {
                        using (var stream = new StreamReader(full))
                        {
                            // The cast throws if a file's root element is not a
                            // ResourceDictionary.
                            ResourceDictionary resourceDict = (ResourceDictionary)XamlReader.Load(stream.BaseStream, xamlParserContext);
                            ApplicationInstance.Resources.MergedDictionaries.Add(resourceDict);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A file that fails to open or parse ends the whole load. Dictionaries
                        // merged before it stay merged.
                        throw ex;
                    }
                }
            }

            string dirResources = Path.Combine(AppSettings.ApplicationDirectory, @"Editor/Config/Resources/");
            if (Directory.Exists(dirResources))
            {
                foreach (string f in Directory.GetFiles(dirResources, "*.xaml"))
                {
                    string full = Path.Combine(dirResources, f);
                    try
                    {
                        using (var stream = new StreamReader(full))
                        {
                            ResourceDictionary resourceDict = (ResourceDictionary)XamlReader.Load(stream.BaseStream, xamlParserContext);
                            ApplicationInstance.Resources.MergedDictionaries.Add(resourceDict);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Iterative depth-first search with an explicit stack, matching file names exactly and
        /// case-sensitively. Returns an empty list if nothing matches.
        /// </summary>
        public static List<String> FindFile(string rootFolder, string fileName)
        {
            List<String> files = new List<string>();
            Stack<String> stack = new Stack<string>();

            stack.Push(rootFolder);

            while (stack.Count > 0)
            {
                String dir = stack.Pop();
                try
                {
                    String[] foundFiles = Directory.GetFiles(dir);
                    if (foundFiles != null)
                    {
                        for (int i = 0; i < foundFiles.Length; i++)
                        {
                            if (Path.GetFileName(foundFiles[i]) == fileName)
                                files.Add(foundFiles[i]);
                        }
                    }
                }
                catch { }

                try
                {
                    String[] directories = Directory.GetDirectories(dir);

                    if (directories != null)
                    {
                        for (int i = 0; i < directories.Length; ++i)
                        {
                            // Pushed in order, so the last subdirectory is popped and searched
                            // first.
                            stack.Push(directories[i]);
                        }
                    }
                }
                catch { }
            }

            return files;
        }

        public static Application ApplicationInstance
        {
            // Null when no WPF Application object exists, so the Localize overloads need one.
            get { return System.Windows.Application.Current; }
        }

        public static string Localize(string LocDictionaryKey)
        {
            // TryFindResource searches the application resources, including merged dictionaries,
            // and returns null for an unknown key. The cast throws if the resource is not a
            // string.
            string result = (string)ApplicationInstance.TryFindResource(LocDictionaryKey);

            if (result == null)
            {
                // A missing key shows up as "<MissingLoc:key>" in the UI instead of failing.
                result = String.Format("<MissingLoc:{0}>", LocDictionaryKey);
            }

            return result;
        }

        public static string Localize(string LocDictionaryKey, params object[] Args)
        {
            // The localized text is the format string. A placeholder with no matching argument
            // throws FormatException, and extra arguments are ignored.
            return String.Format(Localize(LocDictionaryKey), Args);
        }

        public static string Localize(string LocDictionaryKey, object Arg0)
        {
            return String.Format(Localize(LocDictionaryKey), Arg0);
        }

        public static string Localize(string LocDictionaryKey, object Arg0, object Arg1)
        {
            return String.Format(Localize(LocDictionaryKey), Arg0, Arg1);
        }

        public static string Localize(string LocDictionaryKey, object Arg0, object Arg1, object Arg2)
        {
            return String.Format(Localize(LocDictionaryKey), Arg0, Arg1, Arg2);
        }

        public static string MakeFullName(string InClassName, string InFullyQualifiedPath)
        {
            // Inverse of the two getters above: ("Actor", "/Game/A") gives "Actor /Game/A". A
            // class name containing a space will not split back the same way.
            return InClassName + " " + InFullyQualifiedPath;
        }

        public static string VisualTreeToString(FrameworkElement InNode)
        {
            StringBuilder OutVisualTreeString = new StringBuilder();
            // The root is written at indent 0 and its descendants one level deeper per generation.
            BuildVisualTreeString(OutVisualTreeString, InNode, 0);
            return OutVisualTreeString.ToString();
        }
    }
}
