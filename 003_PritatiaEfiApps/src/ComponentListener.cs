/*
 * Subscribes to a new context's PropertyChanged after disposing the previous context and, when
 * given a stream, writes one line to it per property change; Dispose unsubscribes and closes the
 * writer.
 */
using System;
using System.IO;
using System.ComponentModel;
namespace Pritatia.Efi.Apps
{
    public class ComponentListener : IDisposable
    {
        private StreamWriter _streamWriter;
        private INotifyPropertyChanged _propObj;

        public ComponentListener(object context, Stream reportStream = null) : this(context, null, reportStream)
        {
        }

        /// <summary>
        /// A report stream is wrapped only when newContext raises PropertyChanged; otherwise
        /// nothing is ever written, not even the initial line.
        /// </summary>
        public ComponentListener(object newContext, object currentContext, Stream reportStream = null)
        {

            (currentContext as IDisposable)?.Dispose();

            if ((newContext as INotifyPropertyChanged) is INotifyPropertyChanged notify)
            {
                _propObj = notify;
                _propObj.PropertyChanged += PropertyChangedObj_PropertyChanged;

                if (reportStream != null)
                {
                    _streamWriter = new StreamWriter(reportStream);
                }


            }

            Report($"Initlzd");
        }

        private void Report(string msg)
        {
            if (_streamWriter != null)
            {
                _streamWriter.WriteLine(msg);
            }
        }


        private void PropertyChangedObj_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // For example, a change to Stage on an UpdateStatus is written as
            // ComponentListener:UpdateStatus:Stage.
            Report($"ComponentListener:{sender.GetType().Name}:{e.PropertyName}");
        }

        public void Dispose()
        {
            // Closing the writer flushes any buffered lines and also closes the stream that was
            // passed to the constructor.
            _streamWriter?.Close();
            _streamWriter = null;

            if (_propObj != null)
            {
                _propObj.PropertyChanged -= PropertyChangedObj_PropertyChanged;

            }
        }
    }
}
