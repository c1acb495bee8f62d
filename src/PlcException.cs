/*
 * Exception types for PLC failures. The response variant keeps the sent and received strings and
 * folds both into Message.
 */
using System;

namespace PlcKit {
    public class PlcException : Exception {
        public PlcException()
            : base() { }
    }

    public class PlcConnectionException : PlcException {
        public PlcConnectionException()
            : base() { }
    }

    public class PlcResponseException : PlcException {
        private string sendString;
        private string responseString;
        public PlcResponseException () :base(){}
        public PlcResponseException(string send, string response) {
            sendString = send;
            responseString = response;
        }

        public string SendString {
            get { return sendString; }
        }

        public string ResponseString {
            get { return responseString; }
        }

        /// <summary>
        /// Appends two labelled lines, "Send : " and "Response : ", after the base message; a null
        /// field shows as empty text.
        /// </summary>
        public override string Message {
            get {
                string lb = Environment.NewLine;
                return base.Message + lb
                       + "Send : " + sendString + lb + lb
                       + "Response : " + responseString + lb;
            }
        }
    }
}
