using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CrClient
{
   /// <summary>
   /// Extension helpers that turn plugin menu definitions into Windows Forms tool strip items.
   /// </summary>
   public static class CrClientUtils
   {
      /// <summary>
      /// The width and height arguments are never used, so the image keeps its stream size. A null
      /// stream yields null, which gives an entry with no icon.
      /// </summary>
      public static Image CreateImage(this Stream imageStream, double width, double height)
      {
         if (imageStream == null)
         {
            return null;
         }

         return Image.FromStream(imageStream);
      }

      public static void ConvertToItemCollection(this List<CrPluginAPI.CrMenuItem> srcItems, List<ToolStripItem> dstItems)
      {
         if (srcItems == null)
         {
            return;
         }

         foreach (CrPluginAPI.CrMenuItem menuItem in srcItems)
         {
            // Blank or whitespace-only text marks a separator, so any icon, click action or
            // subitems on that entry are dropped.
            if (string.IsNullOrWhiteSpace(menuItem.Text))
            {
               dstItems.Add(new ToolStripSeparator());
            }
            else
            {
               ToolStripMenuItem item = new ToolStripMenuItem(menuItem.Text, menuItem.Icon.CreateImage(16.0, 16.0));
               if (menuItem.OnClick != null)
               {
                  item.Click += new EventHandler(menuItem.OnClick.Invoke);
               }

               List<ToolStripItem> dropDown = new List<ToolStripItem>();
               // Recurses into subitems; a null Items list leaves the drop-down empty.
               menuItem.Items.ConvertToItemCollection(dropDown);
               item.DropDownItems.AddRange(dropDown.ToArray());

               dstItems.Add(item);
            }
         }
      }
   }
}
