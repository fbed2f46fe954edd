/*
 * Packs the loaded images into one atlas with a binary space partition tree whose leaves are free
 * or used rectangles. Images are inserted from largest to smallest pixel count; each insertion
 * carves a leaf into a slot that fits the image plus its margin on every side. When an image does
 * not fit and AutoResize is on, the selected atlas resolution is enlarged and the whole pack
 * restarts on a fresh tree.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;

namespace AtlasBuilder
{
	class PackTextures
	{
		/// <summary>
		/// Depth-first search, left child before right, for a free leaf; on success it writes
		/// ImageToPack.Position and returns true. Example, 256x256 leaf, 100x50 image, margin 2:
		/// MaxRect is (104,54), ImageRight 152 and ImageBottom 202, so the leaf splits into a
		/// 256x54 top band and the rest. The band then splits at x=104, and its 104x54 left part
		/// fits exactly, giving position (2,2).
		/// </summary>
		static bool InsertImage(ImageInfos ImageToPack, BspTree Node)
		{
			if (Node.Left != null) //Go left
			{
				if (InsertImage(ImageToPack, Node.Left))
				{
					return true;
				}
			}

			// A split node always gets both children, so a node whose Right is null is a leaf.
			if (Node.Right != null) //Go right
				return InsertImage(ImageToPack, Node.Right);
			else
			{
				//If we are a leaf start here
				if (Node.IsImagePresent) // There is already a texture here
				{
					return false;
				}

				//Skip if the image is too big to fit
				Vector2i MaxRect = new Vector2i();
				MaxRect.X = (int)(Node.TopLeft.X + ImageToPack.Width + 2 * ProjectInfos.Instance.PackerMargin);
				MaxRect.Y = (int)(Node.TopLeft.Y + ImageToPack.Height + 2 * ProjectInfos.Instance.PackerMargin);
				if (MaxRect.X > Node.BottomRight.X || MaxRect.Y > Node.BottomRight.Y)
				{
					return false;
				}

				int ImageRight = Node.BottomRight.X - Node.TopLeft.X - (int)(ImageToPack.Width + 2 * ProjectInfos.Instance.PackerMargin);
				int ImageBottom = Node.BottomRight.Y - Node.TopLeft.Y - (int)(ImageToPack.Height + 2 * ProjectInfos.Instance.PackerMargin);

				if (ImageBottom == 0 && ImageRight == 0)
				{
					//Image is perfect fit, stick it there
					ImageToPack.Position = new Vector2f(Node.TopLeft.X + ProjectInfos.Instance.PackerMargin, Node.TopLeft.Y + ProjectInfos.Instance.PackerMargin);
					Node.IsImagePresent = true;
					return true;
				}
				else
				{
					//We have to split
					Node.Right = new BspTree();
					Node.Left = new BspTree();

					if (ImageBottom > ImageRight)
					{
						Node.Left.TopLeft = Node.TopLeft;
						Node.Left.BottomRight = new Vector2i(Node.BottomRight.X, MaxRect.Y);

						Node.Right.TopLeft = new Vector2i(Node.TopLeft.X, MaxRect.Y);
						Node.Right.BottomRight = Node.BottomRight;
					}
					else
					{
						Node.Left.TopLeft = Node.TopLeft;
						Node.Left.BottomRight = new Vector2i(MaxRect.X, Node.BottomRight.Y);

						Node.Right.TopLeft = new Vector2i(MaxRect.X, Node.TopLeft.Y);
						Node.Right.BottomRight = Node.BottomRight;
					}

					// The left child always fits the image in the split direction, so the
					// recursion ends after at most one more split.
					return InsertImage(ImageToPack, Node.Left);
				}
			}
		}

		public static void StandardAlgorithmPack()
		{
			// The images are copied into a new list, so sorting by pixel count leaves LoadedImages
			// in its original order.
			List<ImageInfos> ImagesToPack = new List<ImageInfos>(ProjectInfos.Instance.LoadedImages.OrderByDescending(f => f.PixelNumber));

			if (SoftwareSettings.Instance.AutoResize)
			{
				SoftwareSettings.Instance.XResolutionSelectedIndex = 0;
				SoftwareSettings.Instance.YResolutionSelectedIndex = 0;
			}

			bool RedoNeeded;
			do
			{
				//Create start node
				BspTree StartNode = new BspTree();
				// Each attempt rebuilds the tree from an empty root, so positions from a failed
				// attempt are overwritten.
				StartNode.BottomRight.X = ProjectInfos.Instance.TextureWidth;
				StartNode.BottomRight.Y = ProjectInfos.Instance.TextureHeight;

				RedoNeeded = false;
				for (int i = 0; i < ImagesToPack.Count && !RedoNeeded; i++)
				{
					ImageInfos Current = ImagesToPack[i];

					//If image can't fit in the atlas
					if (!InsertImage(Current, StartNode))
					{
						RedoNeeded = true;

						if (!SoftwareSettings.Instance.AutoResize)
						{
							System.Windows.MessageBox.Show("Too many texture to create the atlas", "Packing error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
							return;
						}
						else
						{
							//Try to resize
							if (ProjectInfos.Instance.TextureHeight >= ProjectInfos.Instance.TextureWidth && SoftwareSettings.Instance.XResolutionSelectedIndex < SoftwareSettings.Instance.XResolutions.Count - 1)
							{
								SoftwareSettings.Instance.XResolutionSelectedIndex++;
							}
							else if (SoftwareSettings.Instance.YResolutionSelectedIndex < SoftwareSettings.Instance.YResolutions.Count - 1)
							{
								SoftwareSettings.Instance.YResolutionSelectedIndex++;
								if (SoftwareSettings.Instance.XResolutionSelectedIndex != 0)
								{
									SoftwareSettings.Instance.XResolutionSelectedIndex--;
								}
							}
							else
							{
								System.Windows.MessageBox.Show("Too many textures to create the atlas", "Packing error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
								return;
							}
						}
					}
				}
			} while (RedoNeeded && SoftwareSettings.Instance.AutoResize);

			// This notification is reached only when every image was placed; both failure paths
			// return before it.
			ProjectInfos.Instance.OnPropertyChanged("GlobalRectangleList");
		}
	}
}
