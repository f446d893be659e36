/*
 * Relays values from observed sources to every client of a DataServer. Each value from a
 * subscribed observable is translated into records, and each record is broadcast on its own.
 * Observables can be passed to the constructor or added later through Observe.
 */
using LadybugCore.Model;
using LadybugCore.Utilities;
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace LadybugCore.Services
{
    public class ServerDataService : IObserver<object>
    {
        private IDataTranslator dataTranslator;
        private DataServer server;

        public ServerDataService(DataServer server,IDataTranslator translator, IList<IObservable<object>> observables)
        {
            this.server = server;
            this.dataTranslator = translator;

            foreach (IObservable<object> observable in observables)
            {
                observable.Subscribe(this); 
            }
        }

        public void Observe(IObservable<object> observable)
        {
            observable.Subscribe(this);
        }

        /// <summary>
        /// Completion and errors are ignored, and no subscription is stored, so there is nothing to
        /// clean up.
        /// </summary>
        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }

        public void OnNext(object value)
        {
            IEnumerable<Record> records = dataTranslator.TranslateToRecord(value);

            foreach(Record record in records)
            {
                PushToServer(record);
            }
        }

        private void PushToServer(Record record)
        {
            server.Broadcast(record);
        }
    }
}
