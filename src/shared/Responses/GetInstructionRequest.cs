/*
 * Maps an instruction response, whose property names follow snake_case JSON names, into a result
 * code and one Response. Response compares by content and converts explicitly into Instruction,
 * which is also how the older saved-instruction format gets migrated.
 */
using System;
using Android.Content;
using Newtonsoft.Json;
using Velrevel.shared.Classes;

namespace Velrevel.shared.Responses
{
    public class GetInstructionRequest
    {
        /// <summary>
        /// An integer code carried as received; nothing here interprets its values.
        /// </summary>
        public int result { get; set; }
        public Response response { get; set; }

        public class Response : IEquatable<Response>
        {
            public string medicine_title { get; set; }
            public string medicine_manufacturer { get; set; }
            public string medicine_international_title { get; set; }
            public string ATC_code { get; set; }
            public string ATC_title { get; set; }
            public string pharmacological_group { get; set; }
            public string html { get; set; }
            public string error_message { get; set; }

            /// <summary>
            /// Compares the seven content fields and leaves out error_message, so responses that
            /// differ only in error text count as equal.
            /// </summary>
            public bool Equals(Response other)
            {
                if (other == null) return false;
                return string.Equals(medicine_title, other.medicine_title) &&
                       string.Equals(html, other.html) &&
                       string.Equals(medicine_manufacturer, other.medicine_manufacturer) &&
                       string.Equals(medicine_international_title, other.medicine_international_title) &&
                       string.Equals(ATC_code, other.ATC_code) &&
                       string.Equals(ATC_title, other.ATC_title) &&
                       string.Equals(pharmacological_group, other.pharmacological_group);
            }

            /// <summary>
            /// Copies the seven content fields one to one; error_message is dropped, and Name1 and
            /// Name2 stay null. A null argument throws NullReferenceException.
            /// </summary>
            public static explicit operator Instruction(Response getInstructionRequestResponse)
            {
                return new Instruction
                {
                    MedicineTitle = getInstructionRequestResponse.medicine_title,
                    MedicineManufacturer = getInstructionRequestResponse.medicine_manufacturer,
                    MedicineInternationalTitle = getInstructionRequestResponse.medicine_international_title,
                    ATCCode = getInstructionRequestResponse.ATC_code,
                    ATCTitle = getInstructionRequestResponse.ATC_title,
                    PharmacologicalGroup = getInstructionRequestResponse.pharmacological_group,
                    Html = getInstructionRequestResponse.html
                };
            }
        }
    }
}
