/*
 * Adds the PLC's host and port to the base server settings, reports them in PlcDescription, and
 * saves and restores both next to the listen port during serialization.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Runtime.Serialization;

namespace PlcKit
{
    [Serializable]
    public abstract class PlcEther : Plc, IPlcEtherSettings
    {
        string plcHost;
        ushort plcPortNo;


        public PlcEther()
        {
        }

        #region methods
        #region IPlcEtherSettings
        public string PlcHost
        {
            get { return plcHost; }
            set { plcHost = value; }
        }

        public ushort PlcPortNo
        {
            get { return plcPortNo; }
            set { plcPortNo = value; }
        }

        /// <summary>
        /// Built on every read, so changes to host or port show at once.
        /// </summary>
        public override string PlcDescription { get { return "PLC " + PlcHost + ":" + PlcPortNo.ToString(); } }
        #endregion
        #endregion

        #region Serialize
        /*
         * Deserializing Constructor Forcing
         */
        public PlcEther(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Each value has its own try, so a stream lacking PlcHost still restores PlcPortNo; a
            // missing value stays null or 0.
            try
            {
                this.PlcHost = info.GetString("PlcHost");
            }
            catch(Exception)
            {

            }
            try
            {
                this.PlcPortNo = info.GetUInt16("PlcPortNo");
            }
            catch (Exception)
            {

            }
        }

        /*
        * Serializing Method Forcing
        */
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base call adds the listen port, so the stored data holds all three values the
            // deserializing constructors read.
            base.GetObjectData(info, context);
            info.AddValue("PlcHost", this.PlcHost);
            info.AddValue("PlcPortNo", this.PlcPortNo);
        }
        #endregion
    }
}
