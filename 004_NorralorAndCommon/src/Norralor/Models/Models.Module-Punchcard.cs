/*
 * A punchcard item whose state comes from PunchStatus, which the punch-count cache fills from the
 * service. Its hole count and reusability come from the item's options. ProcessPunchOrRedeem
 * chooses the service call from that state: a redeemable card is reset, an open card gets a punch.
 * The reply is turned into a ProcessPunchResult for the callback.
 */
using System;
using System.Linq;
using Cyvetix.ContentParsers;
using Cyvetix.Folio.Api;
using Cymetra;
using Norralor.Services;

namespace Norralor.Models
{
    public class Punchcard : ModuleItem
    {
        public string Folder { get; set; }
        public string BusinessId { get; set; } // This is the DTO ID.
        public string LocationId { get; set; }
        public int LastPunchCount { get; set; }
        public int PunchStatus { get; set; }

        public OptionsList Metadata = new OptionsList();

        public Punchcard() : base()
        {
        }

        /// <summary>
        /// Reads the "holes" option, defaulting to 1.
        /// </summary>
        public int HoleCount
        {
            get { return Options.GetAsInt("holes", 1); }
        }
      
        public bool IsRedeemable
        {
            get
            {
                return (this.PunchStatus == 2);
            }
        }

        public bool IsOpen
        {
            get
            {
                // Status 4 counts as open and also as IsReachedDailyPunches, so both can be true
                // together.
                return (this.PunchStatus == 1 || this.PunchStatus == 4);
            }
        }

        public bool IsComplete
        {
            get
            {
                // Covers status 3 and every status outside 1 to 4, e.g. 0 or 5.
                return (this.PunchStatus == 3 || this.PunchStatus > 4 || this.PunchStatus < 1);
            }
        }

        public bool IsReachedDailyPunches
        {
            get
            {
                return (this.PunchStatus == 4);
            }
        }

        public bool IsReusable
        {
            get
            {
                return Options.GetAsBool("reusable", false);
            }
        }

        /// <summary>
        /// A result above 1 is a failure: 5 means a wrong PIN, and any other value such as 2 means
        /// a server problem. Results 0 and 1 leave the result as newly constructed.
        /// </summary>
        public void InvalidatePunchcard(string email, string pin, string punchId, Action<ProcessPunchResult, string> callback)
        {
            var svc = Factory.CreatePunchcardService();
                
            svc.InvalidatePunch(email, punchId, pin, (result, sError) => {
                var r = new ProcessPunchResult();
                if (result > 1)
                {
                    r.Succeeded = false;

                    if (result == 5)
                    {
                        r.ErrorMessage = "Incorrect PIN number";
                    } 
                    else
                    {
                        r.ErrorMessage = "A server issue prevented this card from being redeemed. Please try again.";
                    }
                }

                if (callback != null) callback(r, sError);
            });
        }
        /// <summary>
        /// Redeemable is checked before open. A card that is neither, such as a complete one, makes
        /// no service call, and the callback is never invoked.
        /// </summary>
        public void ProcessPunchOrRedeem(string email, string pin, Action<ProcessPunchResult, string> callback)
        {
            if (IsRedeemable)
            {
                var svc = Factory.CreatePunchcardService(); 
                svc.ResetPunch(email, this.Id, pin, (result, sError) => {
                    var r = new ProcessPunchResult();
                    if (result > 1)
                    {
                        r.Succeeded = false;

                        if (result == 5)
                        {
                            r.ErrorMessage = "Incorrect PIN number";
                        } 
                        else
                        {
                            r.ErrorMessage = "A server issue prevented this card from being redeemed. Please try again.";
                        }
                    }

                    if (callback != null) callback(r, sError);
                });
            }
            else if (IsOpen)
            {
                // Sends the "title" option, or "Untitled" when it is missing, along with
                // HoleCount.
                Factory.CreatePunchcardService().SetPunch(email, this.BusinessId, this.LocationId, this.Id, 
                    this.Options.GetAsString("title", "Untitled"),
                    this.HoleCount, 
                    pin, 
                    (result, sError) => {

                    if (callback != null) callback(ProcessPunchResult.FromPunchResponse(result), sError);
                });
            }
        }
    }
}
