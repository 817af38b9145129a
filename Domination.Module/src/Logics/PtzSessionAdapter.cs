/*
 * Wraps one PTZ session from a NetVideo channel behind a single lock. TryOpenSession acquires the
 * session once and reuses it, and CloseSession disposes it. ExecutePtzCommand clamps speed to
 * 1..100, sends it only when it changes, and maps each PtzCommand to a session movement. A failed
 * session call disposes and drops the session, so TryOpenSession must succeed again before the
 * next command.
 */
using System;
using System.ComponentModel;
using Universal.BaseTypes.Enums;
using Universal.Common;

namespace Domination.Module.Logics
{
    public class PtzSessionAdapter
    {
        /// <summary>
        /// Null means no open session, and every failure path resets it to null.
        /// </summary>
        private NetVideo.ptz.IPTZSession _session;
        private readonly object _lockPtzObj = new object();
        /// <summary>
        /// Holds the last speed sent. Zero means none sent yet, so the first command always applies
        /// its clamped speed.
        /// </summary>
        private int _speed;
        private readonly ILogger _logger;

        public PtzSessionAdapter(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Закрытие сессии.
        /// </summary>
        public void CloseSession()
        {
            lock (_lockPtzObj)
            {
                try
                {
                    if (_session != null)
                    {
                        _session.Dispose();
                        _session = null;
                    }
                    // Zeroing the speed makes the next session opened receive its speed
                    // preferences again.
                    _speed = 0;
                }
                catch (Exception)
                {
                    // Even if Dispose throws, the reference is dropped before the exception is
                    // rethrown.
                    _session = null;
                    throw;
                }
            }
        }

        /// <summary>
        /// Clamps in place; with min 1 and max 100, 0 becomes 1 and 250 becomes 100.
        /// </summary>
        private void CheckValue(ref int value, int min, int max)
        {
            if (value < min)
                value = min;

            if (value > max)
                value = max;
        }

        /// <summary>
        /// Открыть сессию
        /// </summary>
        /// <param name="channel"></param>
        /// <returns>Признак успешной попытки</returns>
        public bool TryOpenSession(NetVideo.NetVideoChannel channel)
        {
            lock (_lockPtzObj)
            {
                try
                {
                    // An existing session is kept, so repeated calls do not acquire a second one.
                    if (_session == null)
                        _session = channel.AcquirePTZSession();
                }
                catch (Exception ex)
                {
                    // Failures are logged and reported as false rather than thrown.
                    _logger.WriteEntry(ex.Message + ex.StackTrace + ex.InnerException);
                    _session?.Dispose();
                    _session = null;
                }
            }
            return _session != null;
        }

        /// <summary>
        /// Отослать команду
        /// </summary>
        /// <param name="command"></param>
        /// <param name="speed"></param>
        public void ExecutePtzCommand(PtzCommand command, int speed)
        {
            // Throws unless TryOpenSession has succeeded and the session has not been closed
            // since.
            if (_session == null)
                throw new InvalidOperationException("Попытка управления ptz при закрытой сессии");

            lock (_lockPtzObj)
            {
                CheckValue(ref speed, 1, 100);
                // For example, speed 150 is clamped to 100, and if 100 was last sent no Apply call
                // is made. The same value is passed for both preference arguments.
                if (_speed != speed)
                {
                    _speed = speed;
                    _session.Apply(new NetVideo.ptz.PTZUserPreferences(speed, speed));
                }
                try
                {
                    switch (command)
                    {
                        case PtzCommand.TurnLeftUp:
                            _session.UpLeft();
                            break;

                        case PtzCommand.TurnUp:
                            _session.Up();
                            break;

                        case PtzCommand.TurnRightUp:
                            _session.UpRight();
                            break;

                        case PtzCommand.TurnLeft:
                            _session.Left();
                            break;

                        case PtzCommand.TurnRight:
                            _session.Right();
                            break;

                        case PtzCommand.TurnLeftDown:
                            _session.DownLeft();
                            break;

                        case PtzCommand.TurnRightDown:
                            _session.DownRight();
                            break;

                        case PtzCommand.TurnDown:
                            _session.Down();
                            break;

                        case PtzCommand.NarrowAngle:
                            _session.ZoomIn();
                            break;

                        case PtzCommand.WidenAngle:
                            _session.ZoomOut();
                            break;

                        case PtzCommand.Stop:
                            _session.Stop();
                            break;

                        default:
                            throw new InvalidEnumArgumentException($"Нет обработчика для элемента {command}");
                    }
                }
                catch (InvalidEnumArgumentException)
                {
                    // An unknown command is rethrown with the session left open; only failures
                    // from session calls discard it.
                    throw;
                }
                catch (Exception)
                {
                    // After a failed session call the session is disposed and dropped, and speed
                    // is reset so a reopened session gets its preferences again.
                    _session?.Dispose();
                    _session = null;
                    _speed = 0;
                    throw;
                }
            }
        }

        public void GoToPosition(int position)
        {
            lock (_lockPtzObj)
            {
                // Does nothing when no session is open, unlike ExecutePtzCommand, which throws;
                // the position is passed to the session unchanged.
                _session?.GoToPosition(position);
            }
        }
    }
}
