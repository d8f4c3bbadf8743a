/*
 * Runs a firmware update through the Kb controller's software update service as one blocking
 * sequence, showing progress through a WorkingHelper. Update may first disable the battery. It
 * then switches the service off and waits for Idle, switches it on and waits for
 * ReadyToReceiveUpdate, sends the file, and waits for CrcOk before resetting the service. Each
 * wait loop checks the abort flag, compares its stopwatch with a timeout from settings and sleeps
 * SendUpdatePoll between reads. Failures show a message box and return false, and a finally block
 * re-enables a battery that this run disabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using JalleRel.IO.Spf;
using LightCore;
using WelleFen.Device;
using WelleFen.Tools;
using WelleFen.Wizard;

namespace WelleFen
{
    internal class DoWork : IDoWork
    {
        public const byte SendUpdateMaxRetry = 4;
        /// <summary>
        /// Pause in milliseconds between state reads in every wait loop.
        /// </summary>
        public const int  SendUpdatePoll = 100;
        private readonly IContainer _container;
        /// <summary>
        /// Power ids for which Update may disable the battery, used together with the UiVersion
        /// tests below.
        /// </summary>
        private readonly List<uint> _batteryPowerIds = new List<uint> {0x2710, 0x2712};

        public DoWork(IContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Returns true only after CrcOk is seen and the service reset is sent. Each handled
        /// failure shows its own message box and returns false; any other exception type leaves the
        /// method after the finally block runs.
        /// </summary>
        public bool Update(string file)
        {
            // Set only when ReadVersionSw succeeds; the finally block reads it to decide whether
            // to call EnableBattery.
            var batteryDisabled = false;
            // Both timeouts are milliseconds, compared with ElapsedMilliseconds. The erase timeout
            // bounds the first two loops and the check timeout bounds the last one.
            var timeoutErasingFlash = Properties.Settings.Default.TimeoutErasingFlash;
            var timeoutCheckingUpdate = Properties.Settings.Default.TimeoutCheckingUpdate;

            var options = _container.Resolve<Options>();
            var wizardLogic = _container.Resolve<WizardLogic>();
            var inverter = _container.Resolve<IInverter>();
            var kb = _container.Resolve<IKb>();
            var main = _container.Resolve<IMain>();

            // The try's finally runs first, then wh and the SpfAutoOffline object are disposed on
            // every exit, including the returns inside the catch blocks.
            using (new SpfAutoOffline())
            using (var wh = _container.Resolve<WorkingHelper>(true))
            {
                try
                {
                    wh.SetWorkingInfo(DoWorkLocalization.Connecting);
                    wh.SetWorkingProgress(0);

                    inverter.Select(SpfController.Kb);

                    if (wizardLogic.Data.UiVersion == 0xB415)
                        kb.DisableLogging();

                    // All three tests must hold: the top four bits of UiVersion clear, PowerId in
                    // the list, and UiVersion below 0x0540. For example, 0x0530 with PowerId
                    // 0x2712 qualifies, but 0x0540 does not.
                    if ((wizardLogic.Data.UiVersion & 0xF000) == 0x0000 && this._batteryPowerIds.Contains(wizardLogic.Data.PowerId) && wizardLogic.Data.UiVersion < 0x0540)
                    {
                        if (options.GetUiVersion() != null)
                        {
                            // If ReadVersionSw throws SpfCommunicationException, the flag stays
                            // false, so DisableBattery is skipped and the finally block never
                            // calls EnableBattery.
                            try
                            {
                                main.ReadVersionSw();
                                batteryDisabled = true;
                            }
                            catch (SpfCommunicationException)
                            {
                                batteryDisabled = false;
                            }

                            if (batteryDisabled)
                                main.DisableBattery();
                        }
                    }

                    // The service must be off and reach Idle before it is switched on below.
                    kb.EnableSoftwareUpdateService(false);
                    
                    wh.SetWorkingInfo(DoWorkLocalization.WaitingForIdle);
                    wh.SetWorkingProgress(2.5);

                    // The remaining time shown is (timeout - elapsed)/1000.0 seconds; with a 60000
                    // ms timeout, after 12500 ms the text reads 47.5.
                    var sw = new Stopwatch();
                    sw.Start();

                    KbSoftwareUpdateServiceState state;
                    for(;;)
                    {
                        if (wh.Abort)
                            throw new CanceledException();

                        state = kb.GetSoftwareUpdateServiceState();
                        if(state == KbSoftwareUpdateServiceState.Idle)
                            break;

                        // Only ErasingExternalFlash and Invalid update the text; any other
                        // non-Idle state keeps polling quietly.
                        if (state == KbSoftwareUpdateServiceState.ErasingExternalFlash)
                            wh.SetWorkingInfo(string.Format(DoWorkLocalization.ErasingFlashTimeout, (timeoutErasingFlash - sw.ElapsedMilliseconds)/1000.0));

                        else if(state == KbSoftwareUpdateServiceState.Invalid)
                            wh.SetWorkingInfo(string.Format(DoWorkLocalization.WaitingTimeout, (timeoutErasingFlash - sw.ElapsedMilliseconds)/1000.0));

                        // The timeout is tested after the state read, so an Idle seen on the last
                        // read still leaves the loop normally.
                        if (sw.ElapsedMilliseconds >= timeoutErasingFlash)
                            throw new TimeoutException();

                        Thread.Sleep(SendUpdatePoll);
                    }

                    wh.SetWorkingInfo(DoWorkLocalization.EnableSoftwareUpdateService);
                    wh.SetWorkingProgress(5);

                        kb.EnableSoftwareUpdateService(true);
                        kb.GetSoftwareUpdateServiceState();

                        wh.SetWorkingInfo(DoWorkLocalization.ErasingFlash);
                        wh.SetWorkingProgress(10);

                    // A new stopwatch gives this loop its own full erase timeout.
                    sw = new Stopwatch();
                    sw.Start();

                    for (;;)
                    {
                        if (wh.Abort)
                            throw new CanceledException();

                        state = kb.GetSoftwareUpdateServiceState();
                        // Idle, ErasingExternalFlash and Invalid mean wait; only
                        // ReadyToReceiveUpdate leaves the loop, and any other state throws
                        // InvalidOperationException, reported by its handler below.
                        if (state == KbSoftwareUpdateServiceState.Idle)
                            wh.SetWorkingInfo(string.Format(DoWorkLocalization.WaitingTimeout, (timeoutErasingFlash - sw.ElapsedMilliseconds)/1000.0));
                        
                        else if (state == KbSoftwareUpdateServiceState.ErasingExternalFlash)
                            wh.SetWorkingInfo(string.Format(DoWorkLocalization.ErasingFlashTimeout, (timeoutErasingFlash - sw.ElapsedMilliseconds)/1000.0));
                        
                        else if (state == KbSoftwareUpdateServiceState.ReadyToReceiveUpdate)
                            break;

                        else if (state == KbSoftwareUpdateServiceState.Invalid)
                            wh.SetWorkingInfo(string.Format(DoWorkLocalization.WaitingTimeout, (timeoutErasingFlash - sw.ElapsedMilliseconds)/1000.0));
                        
                        else
                            throw new InvalidOperationException(string.Format("Wrong state!\nActual: {0}\nExpected: {1}", state, KbSoftwareUpdateServiceState.ReadyToReceiveUpdate));

                        if (sw.ElapsedMilliseconds >= timeoutErasingFlash)
                            throw new TimeoutException();

                        Thread.Sleep(SendUpdatePoll);
                    }

                        wh.SetWorkingInfo(DoWorkLocalization.SendingUpdate);
                        wh.SetWorkingProgress(15);

                        // The callback maps progress p from 0 to 100 onto 15 to 90 on the bar: p =
                        // 40 gives 45, and p = 100 gives 90, where the next stage starts.
                        kb.SendUpdateToSoftwareUpdateService(file, p =>
                                                                    {
                                                                        if (wh == null)
                                                                            return;

                                                                        wh.SetWorkingInfo(string.Format(DoWorkLocalization.SendingUpdateProgress, p));
                                                                        wh.SetWorkingProgress(p*0.75 + 15);

                                                                        // This cancel is thrown inside the callback, so it
                                                                        // reaches the CanceledException handler only by
                                                                        // passing out through
                                                                        // SendUpdateToSoftwareUpdateService.
                                                                        if (wh.Abort)
                                                                            throw new CanceledException();
                                                                    });

                    wh.SetWorkingInfo(DoWorkLocalization.CheckingUpdate);
                    wh.SetWorkingProgress(90);

                    // Reset then Start restarts the stopwatch at zero for the check timeout.
                    sw.Reset();
                    sw.Start();

                    for (;;)
                    {
                        if (wh.Abort)
                            throw new CanceledException();

                        state = kb.GetSoftwareUpdateServiceState();

                        if (state == KbSoftwareUpdateServiceState.ReceivingUpdate)
                            wh.SetWorkingInfo(string.Format(DoWorkLocalization.CheckingUpdateTimeout, (timeoutCheckingUpdate - sw.ElapsedMilliseconds)/1000.0));

                        else if (state == KbSoftwareUpdateServiceState.CheckingUpdate)
                            wh.SetWorkingInfo(string.Format(DoWorkLocalization.CheckingUpdateTimeout, (timeoutCheckingUpdate - sw.ElapsedMilliseconds)/1000.0));
                        
                        else if (state == KbSoftwareUpdateServiceState.CrcOk)
                        {
                            wh.SetWorkingInfo(DoWorkLocalization.Reset);
                            wh.SetWorkingProgress(95);
                            kb.ResetSoftwareUpdateService();
                            break;
                        }

                        else if (state == KbSoftwareUpdateServiceState.CrcError)
                        {
                            // A checksum failure returns false directly rather than through a
                            // catch block; the finally block still re-enables a disabled battery.
                            MessageBoxEx.Show(_container.Resolve<MainForm>(), DoWorkLocalization.ChecksumError, DoWorkLocalization.UpdateError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }

                        else if (state == KbSoftwareUpdateServiceState.Invalid)
                            wh.SetWorkingInfo(string.Format(DoWorkLocalization.WaitingTimeout, (timeoutCheckingUpdate - sw.ElapsedMilliseconds)/1000.0));

                        else
                        {
                            var states = new List<KbSoftwareUpdateServiceState>
                                             {
                                                 KbSoftwareUpdateServiceState.ReceivingUpdate,
                                                 KbSoftwareUpdateServiceState.CheckingUpdate,
                                                 KbSoftwareUpdateServiceState.CrcOk
                                             };

                            // The expected states are joined with ", ", giving "ReceivingUpdate,
                            // CheckingUpdate, CrcOk" in the message.
                            throw new InvalidOperationException(string.Format("Wrong state!\nActual: {0}\nExpected: {1}", state, states.Select(s => s.ToString()).Aggregate((s1, s2) => s1 + ", " + s2)));
                        }

                        if (sw.ElapsedMilliseconds >= timeoutCheckingUpdate)
                            throw new TimeoutException();

                        Thread.Sleep(SendUpdatePoll);
                    }

                    wh.SetWorkingInfo(DoWorkLocalization.Done);
                    wh.SetWorkingProgress(100);
                    // Clearing the flag on success keeps the finally block from calling
                    // EnableBattery after a completed update.
                    batteryDisabled = false;
                    return true;
                }
                catch (SpfCommunicationException ex)
                {
                    // Each handler tags its text with its own reference number and shows it over
                    // the resolved MainForm; this handler and the InvalidOperationException one
                    // also append the exception message in brackets.
                    MessageBoxEx.Show(_container.Resolve<MainForm>(), Localization.GlobalCommunicationError.AddErrorRefNo(1005) + " [" + ex.Message + "]", Localization.GlobalError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                catch (CanceledException)
                {
                    MessageBoxEx.Show(_container.Resolve<MainForm>(), DoWorkLocalization.UpdateCanceledByUser.AddErrorRefNo(1006), Localization.GlobalError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                catch (InvalidOperationException ex)
                {
                    MessageBoxEx.Show(_container.Resolve<MainForm>(), DoWorkLocalization.InvalidOperationError.AddErrorRefNo(1007) + " [" + ex.Message + "]", Localization.GlobalError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                catch (TimeoutException)
                {
                    MessageBoxEx.Show(_container.Resolve<MainForm>(), DoWorkLocalization.TimeoutError.AddErrorRefNo(1008), Localization.GlobalError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                finally
                {
                    // EnableBattery communication failures are swallowed, so they cannot replace
                    // the return value or the exception already being handled.
                    if (batteryDisabled)
                    {
                        try
                        {
                            main.EnableBattery();
                        }
                        catch (SpfCommunicationException)
                        {
                        }
                    }
                }
            }
        }
    }
}
