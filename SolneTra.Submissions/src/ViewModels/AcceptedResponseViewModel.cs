/*
 * Turns an accepted submission's correlation id and JSON response into key/value pairs that a
 * Caliburn.Micro view can bind to; both properties are assigned once in the constructor.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SolneTra.Submissions.ViewModels
{
    class AcceptedResponseViewModel : Screen
    {
        #region Public Constructors

        public AcceptedResponseViewModel(string correlationId, string response)
        {
            if (!String.IsNullOrEmpty(response))
            {
                // The response must be a flat JSON object; on null or empty text ResponseValues
                // stays null, not empty.
                ResponseValues = new BindableCollection<System.Collections.Generic.KeyValuePair<string, string>>(JsonConvert.DeserializeObject<Dictionary<string, string>>(response));
            }

            CorrelationId = correlationId;
        }

        #endregion Public Constructors

        #region Public Properties
        public BindableCollection<System.Collections.Generic.KeyValuePair<string, string>> ResponseValues { get; }

        public string CorrelationId { get; }

        #endregion Public Properties
    }
}
