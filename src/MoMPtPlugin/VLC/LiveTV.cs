/*
 * Starts and stops timeshifting of a TV channel for one user through the TV server's remote
 * controller. When timeshifting starts, it returns the result code and the card's RTSP URL, which
 * a stream can then be read from.
 */
using TvControl;

namespace Mompt
{
    class LiveTV
    {
     
        private IController controller;       

        public LiveTV()
        {
            controller = RemoteControl.Instance;
            
        }
        
        /// <summary>
        /// The user is passed by ref because the controller's calls take it by ref. On any result
        /// other than Succeeded, tvcard is not read and rtsp_url is left empty.
        /// </summary>
        public CapturingResult StartTimeshift(ref User user, int channel_id)
        {
            CapturingResult capturing;
            TvResult tvResult;
            VirtualCard tvcard = null;
            
            tvResult = controller.StartTimeShifting(ref user, channel_id, out tvcard);

            if (tvResult != TvResult.Succeeded)
            {
                capturing.result = (int)tvResult;
                capturing.rtsp_url = "";
                return capturing;
            }
            capturing.result = (int)tvResult;
            capturing.rtsp_url = tvcard.RTSPUrl;
            return capturing;
        }

        public void StopTimeshift(ref User user)
        {
            
            // Stops only when the controller reports that this user is timeshifting, so calling it
            // twice does nothing the second time.
            if (controller.IsTimeShifting(ref user))
            {
                
                controller.StopTimeShifting(ref user);
            }
        }

    }
}
