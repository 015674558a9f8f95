using System.Collections.Generic;
using UnityEngine;

#if UNITY_STANDALONE_WIN
using RenderHeads.Media.AVProMovieCapture;
#elif UNITY_IOS
using UnityEngine.Rendering;
using UnityEngine.Analytics;
#endif
using LorbeRel.Gif;

namespace LorbeRel.Video
{
    public interface IPlayer
    {
        PlayerEvent OnVideoFinish { get; }
        bool AutoPlay { get; set; }
        bool Loop { get; set; }
        string MediaPath { get; set; }
        UserMedia DisplayingUserMedia { get; set; }
        VideoController Controller { get; set; }
        void Display(UserMedia userMedia);
        void Display(GIFClip gif);
        void Display(Texture2D image);
        void Display(string path);
        void Display(string path, bool transparency);
        void Display(List<Texture2D> Textures, float delay, bool boomerage);
        void Close();
        bool IsDisplaying();
        bool HasContent();
    }
}
