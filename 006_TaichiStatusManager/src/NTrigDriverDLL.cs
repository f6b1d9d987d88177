/*
 * Wraps two native N-trig sensor libraries: one rotates or reads the sensor orientation, and the
 * other switches pen and touch input. Each public call brackets its native operation between an
 * init call and a deinit call and folds each step's success into one boolean. A false result
 * therefore means at least one step failed, without saying which. CheckNtrigCanRun picks on or off
 * from the display state, the lid, the external screen and the variDriveExist flag, then applies
 * the choice through SetStatus.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using AfterCloselidTemp;
using static AfterCloselidTemp.WinApi;

namespace TaichiStatusManager
{
    public class NTrigDriverDLL
    {
        [DllImport("NTrigSensorRotation.dll")]
        private static extern bool fnNTrigSensorRotationInit();
        [DllImport("NTrigSensorRotation.dll")]
        private static extern bool fnNTrigSensorRotationDeinit();
        [DllImport("NTrigSensorRotation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool fnNTrigSensorRotationRotate(NTrigDriverOrientation rotate);
        [DllImport("NTrigSensorRotation.dll")]
        private static extern int fnNTrigSensorGetOrientation();
        [DllImport("NTrigSensorAPI.dll")]
        private static extern bool fnInitAPI();
        [DllImport("NTrigSensorAPI.dll")]
        private static extern bool fnDeInitAPI();
        [DllImport("NTrigSensorAPI.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool fnSetInputMode(bool penModeStatus, bool touchModeStatus);

        public static bool SetRotate(NTrigDriverOrientation rotate)
        {
            // Deinit runs even when init or rotate fails, because bool &= evaluates its right side
            // regardless of the left.
            bool r = fnNTrigSensorRotationInit();
            r &= fnNTrigSensorRotationRotate(rotate);
            r &= fnNTrigSensorRotationDeinit();
            return r;
        }

        public static bool GetRotate(ref NTrigDriverOrientation nTrigRotate)
        {
            bool r = fnNTrigSensorRotationInit();
            int realValue = 0;
            // If the orientation read throws, the value is shown in two message boxes and
            // nTrigRotate keeps its prior value, while the returned bool reflects only init and
            // deinit.
            try
            {
                realValue = fnNTrigSensorGetOrientation();
                // The raw int is cast without a range check, so an unknown value becomes an enum
                // value with no named member.
                nTrigRotate = (NTrigDriverOrientation)realValue;
            }
            catch (Exception ex)
            {
                MessageBox.Show("result : " + realValue.ToString());
                MessageBox.Show(ex.Message);
            }
            r &= fnNTrigSensorRotationDeinit();
            return r;
        }

        public static bool SetStatus(bool enable)
        {
            bool r = fnInitAPI();
            // One flag drives both pen and touch, so the two are always switched together.
            r &= fnSetInputMode(enable, enable);
            r &= fnDeInitAPI();
            return r;
        }

        public static void CheckNtrigCanRun(EDisplayState curDisplayState, bool externalScreenPlugIn, bool lidisClosed, bool variDriveExist)
        {
            // With an external screen and variDriveExist false, input follows the lid (closed
            // enables it); with variDriveExist true, it follows DeviceRotate.APanelIsRunning.
            // Without an external screen, input is off only in PC_SCREEN_ONLY. The result of
            // SetStatus is discarded in every branch.
            if (externalScreenPlugIn)
            {
                //i-Pen to NTrig
                if (!variDriveExist)
                {
                    //i-pen不存在
                    if (lidisClosed)
                    {
                        NTrigDriverDLL.SetStatus(true);
                    }
                    else
                    {
                        NTrigDriverDLL.SetStatus(false);
                    }
                }
                else
                {
                    //i-pen存在
                    if (DeviceRotate.APanelIsRunning())
                    {
                        NTrigDriverDLL.SetStatus(true);
                    }
                    else
                    {
                        NTrigDriverDLL.SetStatus(false);
                    }
                }
            }
            else
            {
                if (curDisplayState == EDisplayState.PC_SCREEN_ONLY)
                {
                    NTrigDriverDLL.SetStatus(false);
                }
                else
                {
                    NTrigDriverDLL.SetStatus(true);
                }
            }
        }
    }
}
