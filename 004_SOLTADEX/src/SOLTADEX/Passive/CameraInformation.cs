/*
 * Camera entry that reuses the index, name and description of AudioDeviceInformation and adds a
 * list of CameraCapability modes; ToString is inherited, so it shows only index and name.
 */
using System;
using System.Collections.Generic;
namespace SOLTADEX.Passive
{
    [Serializable]
    public class CameraInformation : AudioDeviceInformation
    {
        private List<CameraCapability> _cameraCapabilities;
        /// <summary>
        /// Stores the caller's list reference itself, so later changes to that list show here and a
        /// null argument leaves CameraCapabilities null.
        /// </summary>
        public CameraInformation(int index, string name, string _description, List<CameraCapability> capabilities)
        {
            this._cameraCapabilities = new List<CameraCapability>();
            this.Index = index;
            this.Name = name;
            this.Description = _description;
            this._cameraCapabilities = capabilities;
        }
        public List<CameraCapability> CameraCapabilities
        {
            get
            {
                return _cameraCapabilities;
            }
            set
            {
                _cameraCapabilities = value;
            }
        }

    }
}
