/*
 * Holds output options as public fields with defaults, and the Range attributes bound the values
 * that Unity's Inspector sliders accept.
 */
using UnityEngine;

using System.Threading;
public class GIFOutputSettings
    {
        //repeat count, -1=no repeat, 0=infinit, others=repeat count
        [Range(-1, 10)]
        public int repeat = 0;
        public bool isBoomerang = false;
        public bool autoPrecessWhenRecorded = false;
        [Range(8, 4096)]
        public int width = 256;
        [Range(8, 4096)]


        public int height = -1;
        [Range(1, 30)]
        public int framePerSecond = 15;
        [Range(0.5f, 10)]
        public float playSpeed = 1f;
   
        [Range(1, 100)]
        public int quality = 70;
        [Range(0.1f, 10f)]
        public float bufferSize = 3;
        //save to disk atomically immediate after the recording finished
        public bool autoSaveWhenEnd = true;

        /// <summary>
        /// The full qualification is needed because both imported namespaces define a
        /// ThreadPriority type, so the bare name would be ambiguous.
        /// </summary>
        public System.Threading.ThreadPriority WorkerPriority = System.Threading.ThreadPriority.Highest;
    }
