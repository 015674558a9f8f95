/*
 * Describes photo-editing assets: an edit holds lists of stickers and brushes. Each brush stores
 * its color as a UnityEngine Color and exposes it as a hex string through the Color property.
 */
using LorbeRel.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LorbeRel.Model
{
    public class MMPhotoEdit : MMModel
    {
        public List<MMPhotoEditSticker> Stickers;
        public List<MMPhotoEditBrush> Brushes;
    }

    public class MMPhotoEditSticker : MMModel
    {
        public string DisplayIcon { get; set; }
        public string StickerIcon { get; set; }
    }

    public class MMPhotoEditBrush : MMModel
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Color
        {
            // Reads and writes go through BrushColor, which holds the actual value. The string is
            // converted with ToColor on set and rebuilt with ToHexString(true) on get.
            get { return BrushColor.ToHexString(true); }
            set{ BrushColor = value.ToColor(); }
        }
        public Color BrushColor { get; private set; }
        public string Icon { get; set; }
    }
}
