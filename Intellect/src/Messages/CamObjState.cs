/*
 * Record tying a device SDN to a camera state and a time.
 */
using System;
using IntellectModels;

namespace Intellect.Messages
{
    class CamObjState
    {
        public int Sdn { get; set; }
        
        public CameraState State { get; set; }
        
        public DateTime time { get; set; }
        
        public CamObjState()
        {
            
        }
    }
}
