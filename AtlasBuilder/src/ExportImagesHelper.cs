/*
 * Exports the project's pixels and rectangle data. SaveImageInFile builds a canvas of the project
 * texture size, pastes every loaded image at its position, applies the background and alpha
 * options, and saves the result through FreeImage. SaveCuttedImages cuts each rectangle of the
 * selected image into a file of its own. The SaveHHCoordinateFile overloads write rectangle
 * corners as text lines, and ExportAtlasProject writes the ProjectInfos singleton as XML. Every
 * pixel buffer here uses 4 bytes per pixel with a row stride of width * 4, and all settings are
 * read from ProjectInfos.Instance.
 */
using FreeImageAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Media;

namespace AtlasBuilder
{
    class ExportImagesHelper
    {
        /// <summary>
        /// Opens the file for overwriting. If opening fails it shows an error box and returns null,
        /// so every caller must check for null before writing.
        /// </summary>
        protected static System.IO.StreamWriter CreateStreamWriterIFP(string path, bool append)
        {
            try
            {
                return new System.IO.StreamWriter(path, false);
            }
            catch
            {
                MessageBox.Show("Can't write \"" + path + "\"", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
        }

        /// <summary>
        /// Writes one line per rectangle with the clamped absolute top-left X, Y and bottom-right
        /// X, Y. The values are separated by tab, comma, tab, which ImportHHCoordinateFile splits
        /// on when it reads a file back.
        /// </summary>
        public static void SaveHHCoordinateFile<_T>(string path, _T collection) where _T : IEnumerable<EditableRect>
        {
            System.IO.StreamWriter str = CreateStreamWriterIFP(path, false);
            if (str != null)
            {
                foreach (EditableRect r in collection)
                {
                    String line;
                    Vector2f topLeft = r.ClampedAbsoluteTopLeft;
                    Vector2f botRight = r.ClampedAbsoluteBottomRight;
                    line = topLeft.X + "\t,\t" + topLeft.Y + "\t,\t" + botRight.X + "\t,\t" + botRight.Y;
                    str.WriteLine(line);
                }
                str.Close();
            }
        }

        public static void SaveHHCoordinateFile(string path)
        {
            SaveHHCoordinateFile(path, ProjectInfos.Instance.OrderedGlobalRectangleList);
        }

        public static void SaveHHCoordinateFile(ImageInfos father, string path)
        {
            SaveHHCoordinateFile(path, father.SonsRectangles);
        }

        /// <summary>
        /// Replaces the text after the last dot with "pkat". For example, "out/atlas.png" splits to
        /// ["out/atlas", "png"], becomes ["out/atlas", ".pkat"] and is joined as "out/atlas.pkat".
        /// A path with no dot becomes just "pkat".
        /// </summary>
        public static void SaveAtlasCoordinates(string path)
        {
            string PkatFile = path;
            string[] splits = PkatFile.Split(new char[] { '.' });
            splits[splits.Length - 1] = "pkat";
            // Split removed the dots, so every piece after the first gets its dot back before
            // joining.
            for (int i = 1; i < splits.Length; i++)
            {
                splits[i] = "." + splits[i];
            }
            PkatFile = string.Concat(splits);
            SaveHHCoordinateFile(PkatFile);
        }

        /// <summary>
        /// Copies the source pixel by pixel into dest, shifted by the offset. For example, source
        /// pixel (1, 0) pasted at (10, 2) into a 64-pixel-wide dest lands at byte 11 * 4 + 2 * 256
        /// = 556. No clipping is done, so the source must fit inside dest at that offset.
        /// </summary>
        private static void CopyImageInAtlas(int xOffset, int yOffset, byte[] dest, int destWidth, int destHeight, byte[] src, int srcWidth, int srcHeight)
        {
            int dstWidth = destWidth * 4;
            int sW = srcWidth * 4;
            for (int y = 0, dstY = yOffset; y < srcHeight; y++, dstY++)
            {
                for (int x = 0, dstX = xOffset; x < srcWidth; x++, dstX++)
                {
                    dest[dstX * 4 + dstY * dstWidth] = src[x * 4 + y * sW];
                    dest[dstX * 4 + dstY * dstWidth + 1] = src[x * 4 + y * sW + 1];
                    dest[dstX * 4 + dstY * dstWidth + 2] = src[x * 4 + y * sW + 2];
                    dest[dstX * 4 + dstY * dstWidth + 3] = src[x * 4 + y * sW + 3];
                }
            }
        }

        /// <summary>
        /// Pixels of the requested region that lie outside the source stay transparent black.
        /// </summary>
        private static byte[] GetSubImage(byte[] src, int srcWidth, int srcHeight, int xOffset, int yOffset, int dstWidth, int dstHeight)
        {
            // A new array is all zeros, which is what leaves skipped pixels transparent black.
            // Offsets may be negative.
            byte[] dst = new byte[dstWidth * dstHeight * 4];
            int sW = srcWidth * 4;
            int dW = dstWidth * 4;
            for (int y = 0, srcY = yOffset; y < dstHeight; y++, srcY++)
            {
                for (int x = 0, srcX = xOffset; x < dstWidth; x++, srcX++)
                {
                    if (srcX < 0 || srcY < 0 || srcX >= srcWidth || srcY >= srcHeight)
                        continue;
                    dst[x * 4 + y * dW] = src[srcX * 4 + srcY * sW];
                    dst[x * 4 + y * dW + 1] = src[srcX * 4 + srcY * sW + 1];
                    dst[x * 4 + y * dW + 2] = src[srcX * 4 + srcY * sW + 2];
                    dst[x * 4 + y * dW + 3] = src[srcX * 4 + srcY * sW + 3];
                }
            }
            return dst;
        }

        /// <summary>
        /// Writes the same 4 bytes into each pixel. Callers pass the background as B, G, R, so byte
        /// 0 of each pixel holds blue.
        /// </summary>
        private static void FillImage(int dataSize, byte[] rawDatas, byte R, byte G, byte B, byte A)
        {
            for (int i = 0; i < dataSize; i += 4)
            {
                rawDatas[i] = R;
                rawDatas[i + 1] = G;
                rawDatas[i + 2] = B;
                rawDatas[i + 3] = A;
            }
        }

        /// <summary>
        /// Mixes each colour byte with the background, weighted by that pixel's alpha byte, and
        /// leaves the alpha byte unchanged. The &gt;&gt; 8 stands in for division by 255, and the
        /// sum never goes above 255. For example, c=200 and a=128 over a background of 0 gives
        /// (201*128)&gt;&gt;8 = 100, plus (1*127)&gt;&gt;8 = 0, which is 100. With a=0 the result
        /// is the background value.
        /// </summary>
        private static void PremultiplyAlpha(int dataSize, byte[] datas, byte bgColorR, byte bgColorG, byte bgColorB)
        {
            for (int i = 0; i < dataSize; i += 4)
            {
                datas[i] = (byte)(((datas[i] + 1) * datas[i + 3] >> 8) + ((bgColorR + 1) * (255 - datas[i + 3]) >> 8));
                datas[i + 1] = (byte)(((datas[i + 1] + 1) * datas[i + 3] >> 8) + ((bgColorG + 1) * (255 - datas[i + 3]) >> 8));
                datas[i + 2] = (byte)(((datas[i + 2] + 1) * datas[i + 3] >> 8) + ((bgColorB + 1) * (255 - datas[i + 3]) >> 8));
            }
        }

        /// <summary>
        /// Sets every fourth byte, starting at index 3, to 255, which makes every pixel fully
        /// opaque.
        /// </summary>
        private static void RemoveAlphaChannel(int dataSize, byte[] datas)
        {
            for (int i = 3; i < dataSize; i += 4)
            {
                datas[i] = 255;
            }
        }

        /// <summary>
        /// The blend must run before the alpha reset, because it reads each pixel's alpha. rawDatas
        /// must hold at least TextureWidth * TextureHeight * 4 bytes.
        /// </summary>
        private static void PostEffects(byte[] rawDatas)
        {
            int dataSize = ProjectInfos.Instance.TextureHeight * ProjectInfos.Instance.TextureWidth * 4;
            Color realColor = ProjectInfos.Instance.RealBackgroundColor.Color;

            if (ProjectInfos.Instance.PremultiplyAlpha)
            {
                PremultiplyAlpha(dataSize, rawDatas, realColor.B, realColor.G, realColor.R);
            }

            if (ProjectInfos.Instance.AllowTransparency == false)
            {
                RemoveAlphaChannel(dataSize, rawDatas);
            }
        }

        public static void SaveImageInFile(string path, FREE_IMAGE_FORMAT exportType, bool saveCoordinates)
        {
            int dataSize = ProjectInfos.Instance.TextureHeight * ProjectInfos.Instance.TextureWidth * 4;
            byte[] rawDatas = new byte[dataSize];

            Color realColor = ProjectInfos.Instance.RealBackgroundColor.Color;
            // The canvas starts as the background colour. Its alpha is 0 when
            // TransparentBackground is set, otherwise 255, and PostEffects later blends against
            // this same colour.
            FillImage(dataSize, rawDatas, realColor.B, realColor.G, realColor.R, ProjectInfos.Instance.TransparentBackground ? (byte)0 : (byte)255);

            foreach (ImageInfos images in ProjectInfos.Instance.LoadedImages)
            {                
                // Each image is converted to 32-bit top-down rows with a pitch of width * 4, the
                // same layout as the canvas. Positions and sizes are cut to int.
                byte[] cuttedBytes = new byte[(int)images.Width * (int)images.Height * 4];
                FreeImage.ConvertToRawBits(cuttedBytes, images.LoadedImage, 4 * (int)images.Width, 32, 0, 0, 0, true);
                CopyImageInAtlas((int)images.Position.X, (int)images.Position.Y, rawDatas, ProjectInfos.Instance.TextureWidth, ProjectInfos.Instance.TextureHeight, cuttedBytes, (int)images.Width, (int)images.Height);
            }

            PostEffects(rawDatas);
            
            // The canvas is handed back with the same pitch and top-down flag. The bitmap is
            // unloaded after saving so its native memory is released.
            FIBITMAP final = FreeImage.ConvertFromRawBits(rawDatas, ProjectInfos.Instance.TextureWidth, ProjectInfos.Instance.TextureHeight, ProjectInfos.Instance.TextureWidth * 4, 32, 0, 0, 0, true);
            FreeImage.SaveEx(final, path, exportType);
            FreeImage.UnloadEx(ref final);

            if (saveCoordinates)
            {
                // Appends ".pkat" to the whole path, so "atlas.png" gets "atlas.png.pkat", unlike
                // SaveAtlasCoordinates, which replaces the extension.
                SaveHHCoordinateFile(path + ".pkat");
            }
        }

        public static string GetExtensionFromImageType(FREE_IMAGE_FORMAT exportType)
        {
            return '.' + FreeImage.GetPrimaryExtensionFromFIF(exportType);
        }

        public static void SaveCuttedImages(string path, FREE_IMAGE_FORMAT exportType)
        {
            int selectedImageId = ProjectInfos.Instance.SelectedImageId;
            // -1 means that no image is selected, so nothing is exported.
            if (selectedImageId == -1)
                return;
            int dataWidth = (int)ProjectInfos.Instance.LoadedImages[selectedImageId].Width;
            int dataHeight = (int)ProjectInfos.Instance.LoadedImages[selectedImageId].Height; 
            byte[] imgBytes = new byte[dataWidth * dataHeight * 4];
            FreeImage.ConvertToRawBits(imgBytes, ProjectInfos.Instance.LoadedImages[selectedImageId].LoadedImage, dataWidth * 4, 32, 0, 0, 0, true);

            string savingExtension = GetExtensionFromImageType(exportType);
            // Each rectangle is saved as "<folder>/<RectangleName><extension>"; equal names
            // overwrite each other. It is cut at its place in its own image, not in the atlas.
            foreach (EditableRect r in ProjectInfos.Instance.LoadedImages[selectedImageId].SonsRectangles)
            {
                // The rectangle is taken from the selected image's own pixels, with its corner and
                // size cut to int. Any part that falls outside the image comes out as zero bytes.
                byte[] realImgBytes = GetSubImage(imgBytes, dataWidth, dataHeight, (int)r.TopLeft.X, (int)r.TopLeft.Y, (int)r.Size.X, (int)r.Size.Y);
                FIBITMAP cuttedImg = FreeImage.ConvertFromRawBits(realImgBytes, (int)r.Size.X, (int)r.Size.Y, (int)r.Size.X * 4, 32, 0, 0, 0, true);
                FreeImage.SaveEx(cuttedImg, path + "/" + r.RectangleName + savingExtension, exportType);
                FreeImage.UnloadEx(ref cuttedImg);
            }
        }

        public static void ExportAtlasProject(string path)
        {
            StreamWriter readWriter = CreateStreamWriterIFP(path, false);
            if (readWriter != null)
            {
                XmlSerializer Serializer = new XmlSerializer(typeof(ProjectInfos));
                // The static ProjectPath is set only while Serialize runs and is cleared straight
                // after it; LoadAtlasProject does the same around Deserialize.
                ImageInfos.ProjectPath = path;
                Serializer.Serialize(readWriter, ProjectInfos.Instance);
                ImageInfos.ProjectPath = null;
                readWriter.Close();
                // Marking the project saved and storing the path lets OnSaveAtlasProject save to
                // it later without asking, and keeps the close prompt from appearing.
                SoftwareSettings.Instance.ModifsSaved = true;
                SoftwareSettings.Instance.ProjectPath = path;
            } 
        }
    }
}
