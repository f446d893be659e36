/*
 * Copies each DataPoint among the records that the DataServer receives into the data-point store
 * and ignores every other record type.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using LadybugCore.Interfaces;
using LadybugCore.Utilities;
using LadybugCore.Model;

namespace LadybugCore.Services
{
    public class ServerDataFilter
    {
        private IStore datapointsStore;

        public ServerDataFilter(IStore dpStore,DataServer server)
        {
            this.datapointsStore = dpStore;
            server.ReceivedRecord += ReceivedRecord;
        }
        
        private bool IsStorable(Record rec)
        {
            return rec is DataPoint;
        }

        private void ReceivedRecord(IList<Record> e,TcpClient client)
        {
            foreach (Record rec in e)
            {
                if(IsStorable(rec))
                {
                    // The cast cannot give null here, because IsStorable has already checked the
                    // type.
                    datapointsStore.Create(rec as DataPoint);
                }
            }
        }
    }
}
