/*
 * Declares the outbound channel for commands, requests and configuration, with SendConfig
 * overloaded for datasource and pen-and-touch settings.
 */
using LadybugCore.Model;

namespace LadybugCore.Interfaces
{
    public interface ICommandRouter
    {
        public void SendCommand(LadybugCore.Model.DatasourceCommand command);
        public void SendConfig(DatasourceConfig config);
        public void SendConfig(PenAndTouchConfig config);
        public void SendRequest(RequestData request);
    }
}
