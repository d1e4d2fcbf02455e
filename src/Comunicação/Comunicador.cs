/*
 * Declares the shared types of the communication layer: callback delegates for replies and status
 * text, byte offsets into a frame, a message-type enum, a resource-description struct, and the
 * Comunicador interface that EvverexControl implements.
 */
#region Using Directives
using System;
#endregion

namespace dorderen.Comunicação
{
    delegate void RetExecute(Byte[] resposta);
    delegate void CurrentStatus(string msg);

    /// <summary>
    /// Offsets into a plaintext frame: EvverexControl reads the big-endian total length at TAMANHO
    /// and the service byte at ID_ISEP + 5.
    /// </summary>
    enum BUFPOS : int
    {
        TAMANHO = 0,
        ID_ISEP = 2,
        DADO = 6
    }

    enum PCInVw : int
    {
        TAMANHO = 0,  // bytes 1 e 2
        ID_ISEP = 2,  // bytes 3,4,5,6,7 e 8
        DADOS =6     // demais bytes
    }

    enum MsgType : int // tipo de mensagem do servidor EVVEREX
    {
        MSG_NOT = 0,
        MSG_INFORMATION,
        MSG_WARNING,
        MSG_ERROR,
        MSG_TASK,
        MSG_PROGRESS
    }

    struct ComResources
    {
        public int maxBufTx;
        public int maxBufRx;
        public int version;
        public string protocol;
    }

    interface Comunicador
    {
        bool IsConnected();
        bool Connect();
        bool Disconnect();
        int Execute(Byte[] comando);
        void setRetExecute(RetExecute funcao);
        void setCurrentStatus(CurrentStatus viewer);
        void getResources(ref ComResources r);
        int getLastError();
        void Kill();
    }
}
