/*
 * Turns a punch-card service response into a success flag and a message fit to show the user.
 */
using Norralor.Services;

namespace Norralor.Models
{
    /// <summary>
    /// The outcome of a punch, redeem or invalidate of a punch card.
    /// </summary>
    public class ProcessPunchResult
    {
        public bool Succeeded { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Starts as a success, so only a failing response sets anything.
        /// </summary>
        public ProcessPunchResult()
        {
            Succeeded = true;
        }

        public static ProcessPunchResult FromPunchResponse(SetPunchResponse response)
        {
            var r = new ProcessPunchResult();

            // Ids 0 and 1 count as success. A missing response or any id above 1 fails; id 5 means
            // a wrong PIN and every other failure gets the generic message.
            if (response == null || response.SetPunchResponseId > 1)
            {
                r.Succeeded = false;

                if (response != null && response.SetPunchResponseId == 5)
                {
                    r.ErrorMessage = "Incorrect PIN number";
                }
                else
                {
                    r.ErrorMessage = "A server issue prevented this card from being punched. Please try again.";
                }
            }

            return r;
        }
    }
}
