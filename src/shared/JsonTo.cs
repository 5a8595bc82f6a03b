/*
 * Converts JSON server replies into the app's model objects: medicines, dosages, pharmacies, stock
 * rests, analogue groups, instructions, regions, towns, addresses, user profiles, reserves and a
 * few single values. Each public method turns its System.Json.JsonValue back into text with
 * ToString and deserializes it with Newtonsoft into DefaultResponse, whose Response list holds
 * dictionaries keyed by short field names. A null result or a thrown exception is tracked through
 * GAService's TrackAppException, and the method then returns a fallback (empty string, empty list,
 * null or a fixed value), except JsonToError, which throws. Fields are read with TryGetValue: a
 * missing required key skips one item through continue, and an empty per-item catch drops an item
 * that throws, so one bad entry leaves the rest of a list intact.
 * JsonRestsAndPharmaciesToDictionary matches rests against caller-supplied pharmacies by SN and
 * hands out-of-town matches to AddToNearbyTownInfo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Gms.Maps.Model;
using Newtonsoft.Json;
using Plugin.Multilingual;
using Velrevel.droid.Classes;
using Velrevel.shared.Classes;
using Velrevel.shared.Responses;

namespace Velrevel.shared
{
    /// <summary>
    /// Declares no fields; each method builds its result from its arguments alone, apart from the
    /// calls it makes to GAService, CrossMultilingual and Sorts.
    /// </summary>
    public static class JsonTo
    {
        /// <summary>
        /// Reads the first Response entry, returns its request_id as a string and fills dosageItems
        /// from its dosage_items array. The return value is the empty string when deserialization
        /// fails or request_id is absent; once request_id is found it is returned whatever happens
        /// to the items. Both out lists are created before any early return, so callers never
        /// receive null lists.
        /// </summary>
        public static string JsonToMedicineListAndDosageList(System.Json.JsonValue jsonTypeAhead, out List<MedicineItem> medicineItems, out List<DosageItem> dosageItems)
        {
            var requestId = String.Empty;

            medicineItems = new List<MedicineItem>();
            dosageItems = new List<DosageItem>();

            DefaultResponse deserializeObject;

            try
            {
                // The JsonValue is rendered back to text and parsed again by Newtonsoft;
                // DeserializeObject returns null for the JSON literal null, and that case is
                // tracked like an exception.
                deserializeObject = JsonConvert.DeserializeObject<DefaultResponse>(jsonTypeAhead.ToString());
                if (deserializeObject == null)
                {
                    GAService.GetGASInstance().TrackAppException("Deserialization TypeAhead null", new Exception("Deserialization"));

                    return requestId;
                }
            }
            catch (Exception exc)
            {
                GAService.GetGASInstance().TrackAppException("Deserialization TypeAhead", exc);

                return requestId;
            }

            // Only the first dictionary in Response is read; any further entries are ignored.
            var response = deserializeObject.Response[0];

            if (response.TryGetValue("request_id", out var o))
            {
                // Convert.ToString accepts a numeric or a string request_id alike, so the server
                // may send either.
                requestId = Convert.ToString(o);
            }
            else
            {
                return requestId;
            }

            if (response.TryGetValue("dosage_items", out o))
            {
                // This call sits outside any try, so a dosage_items value that is not a JSON array
                // of objects throws out of the method rather than being tracked.
                var dosageItem = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(o.ToString());
               
                foreach (var t in dosageItem)
                {
                    // The empty catch below drops an item that throws while being read; later
                    // items are still processed.
                    try
                    {
                        var dosage = new DosageItem();

                        // Keys mid, mn, did, dn, pid and pn are required: a missing one skips the
                        // item through continue.
                        if (t.TryGetValue("mid", out o))
                        {
                            dosage.MedicineId = Convert.ToString(o);
                        }
                        else
                        {
                            continue;
                        }

                        if (t.TryGetValue("mn", out o))
                        {
                            dosage.MedicineName = Convert.ToString(o);
                        }
                        else
                        {
                            continue;
                        }

                        if (t.TryGetValue("did", out o))
                        {
                            // -322 is both the starting value and a value that rejects the item.
                            // Int32.TryParse overwrites id, so did "15" gives DosageId 15, did
                            // "abc" fails the parse and skips the item, and did "-322" parses but
                            // is skipped by the check below.
                            var id = -322;

                            if (Int32.TryParse(Convert.ToString(o), out id))
                            {
                                if (id != -322)
                                {
                                    dosage.DosageId = id;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            continue;
                        }

                        if (t.TryGetValue("dn", out o))
                        {
                            dosage.DosageName = Convert.ToString(o);
                        }
                        else
                        {
                            continue;
                        }

                        // dn2 is the only optional key here; without it DosageName2 stays as
                        // DosageItem set it up and the item is still added.
                        if (t.TryGetValue("dn2", out o))
                        {
                            dosage.DosageName2 = Convert.ToString(o);
                        }

                        if (t.TryGetValue("pid", out o))
                        {
                            dosage.ProducerId = Convert.ToString(o);
                        }
                        else
                        {
                            continue;
                        }

                        if (t.TryGetValue("pn", out o))
                        {
                            dosage.ProducerName = Convert.ToString(o);
                        }
                        else
                        {
                            continue;
                        }
                        
                        // Reached only when every required key was present and did passed both
                        // checks.
                        dosageItems.Add(dosage);
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                return requestId;
            }

            return requestId;
        }

        /// <summary>
        /// Returns request_id and fills medicineItems from the medicine_items array of the first
        /// Response entry, placing the n and n2 names into the language slots chosen by the device
        /// culture. Items without id or n are skipped.
        /// </summary>
        public static string JsonToMedicinesList(System.Json.JsonValue jsonTypeAhead, out List<MedicineItem> medicineItems)
        {
            var requestId = String.Empty;

            medicineItems = new List<MedicineItem>();

            // CrossMultilingual supplies the current UI culture; only its two-letter ISO code is
            // used.
            var currentLanguage = CrossMultilingual.Current.CurrentCultureInfo.TwoLetterISOLanguageName;
            string lang;

            // Any culture other than uk falls back to ru, so lang always holds one of the two case
            // labels of the later switch. For example "en" gives "ru" and "uk" gives "uk".
            switch (currentLanguage)
            {
                case "ru":
                    lang = "ru";
                    break;
                case "uk":
                    lang = "uk";
                    break;
                default:
                    lang = "ru";
                    break;
            }

            DefaultResponse deserializeObject;

            try
            {
                deserializeObject = JsonConvert.DeserializeObject<DefaultResponse>(jsonTypeAhead.ToString());
                if (deserializeObject == null)
                {
                    GAService.GetGASInstance().TrackAppException("Deserialization TypeAhead null", new Exception("Deserialization"));

                    return requestId;
                }
            }
            catch (Exception exc)
            {
                GAService.GetGASInstance().TrackAppException("Deserialization TypeAhead", exc);

                return requestId;
            }

            var response = deserializeObject.Response[0];

            if (response.TryGetValue("request_id", out var o))
            {
                requestId = Convert.ToString(o);
            }
            else
            {
                return requestId;
            }

            if (response.TryGetValue("medicine_items", out o))
            {
                // Like the dosage parser, this call is outside any try, so a medicine_items value
                // that is not an array of objects throws out of the method.
                var medicineItem = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(o.ToString());

                for (var i = 0; i < medicineItem.Count; i++)
                {
                    try
                    {
                        var medicine = new MedicineItem();

                        if (medicineItem[i].TryGetValue("id", out o))
                        {
                            medicine.MedicineId = Convert.ToString(o);
                        }
                        else
                        {
                            continue;
                        }

                        // n is the name in the current language and n2 the other one. With lang
                        // "uk", n goes to ValueUK and n2 to ValueRU; with "ru" it is the reverse.
                        // A missing n skips the item; a missing n2 leaves that slot as
                        // MedicineItem set it up.
                        switch (lang)
                        {
                            case "ru":
                                if (medicineItem[i].TryGetValue("n", out o))
                                {
                                    medicine.MedicineName.ValueRU = Convert.ToString(o);
                                    if (medicineItem[i].TryGetValue("n2", out o))
                                    {
                                        medicine.MedicineName.ValueUK = Convert.ToString(o);
                                    }
                                }
                                else
                                {
                                    // continue inside the switch applies to the enclosing for
                                    // loop, so the medicine is not added and the next item is
                                    // read.
                                    continue;
                                }
                                break;
                            case "uk":
                                if (medicineItem[i].TryGetValue("n", out o))
                                {
                                    medicine.MedicineName.ValueUK = Convert.ToString(o);
                                    if (medicineItem[i].TryGetValue("n2", out o))
                                    {
                                        medicine.MedicineName.ValueRU = Convert.ToString(o);
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                                break;
                        }

                        // Reached only when n was present in the language branch taken.
                        medicineItems.Add(medicine);

                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                return requestId;
            }

            return requestId;
        }

        /// <summary>
        /// Returns request_id and sets hint from the n field of medicine_items, which here is read
        /// as a single JSON object rather than an array. hint stays null when deserialization
        /// fails, request_id or medicine_items is missing, or n is absent.
        /// </summary>
        public static string JsonToHint(System.Json.JsonValue jsonHint, out string hint)
        {
            var requestId = String.Empty;

            hint = null;

            DefaultResponse deserializeObject;

            try
            {
                deserializeObject = JsonConvert.DeserializeObject<DefaultResponse>(jsonHint.ToString());
                if (deserializeObject == null)
                {
                    GAService.GetGASInstance().TrackAppException("Deserialization Hint null", new Exception("Deserialization"));

                    return requestId;
                }
            }
            catch (Exception exc)
            {
                GAService.GetGASInstance().TrackAppException("Deserialization Hint",exc);

                return requestId;
            }

            var response = deserializeObject.Response[0];

            if (response.TryGetValue("request_id", out var o))
            {
                requestId = Convert.ToString(o);
            }
            else
            {
                return requestId;
            }

            if (response.TryGetValue("medicine_items", out o))
            {
                // This call is outside the try below: a medicine_items value that is not a JSON
                // object throws out of the method.
                var hintItem = JsonConvert.DeserializeObject<Dictionary<string, object>>(o.ToString());

                try
                {
                    if (hintItem.TryGetValue("n", out o))
                    {
                        hint = Convert.ToString(o);
                    }
                }
                catch
                {
                    // Returning here or falling through gives the same request_id; the catch only
                    // guards the lookup of n.
                    return requestId;
                }
            }
            else
            {
                return requestId;
            }

            return requestId;
        }

        /// <summary>
        /// Builds one Dosage per entry of Response, reading every entry and not only the first, and
        /// returns an empty list on deserialization failure. Required keys are id and ig, both
        /// integers, and t, pid, pt and ag; an entry that lacks one or fails an integer parse is
        /// skipped. The result keeps response order, minus skipped entries.
        /// </summary>
        public static List<Dosage> JsonToDosagesList(System.Json.JsonValue jsonDosages)
        {
            var lresult = new List<Dosage>();

            DefaultResponse deserializeObject;

            try
            {
                deserializeObject = JsonConvert.DeserializeObject<DefaultResponse>(jsonDosages.ToString());
                if (deserializeObject == null)
                {
                    GAService.GetGASInstance().TrackAppException("Deserialization Dosages null", new Exception("Deserialization"));

                    return lresult;
                }
            }
            catch (Exception exc)
            {
                GAService.GetGASInstance().TrackAppException("Deserialization Dosages",exc);

                return lresult;
            }

            var response = deserializeObject.Response;

            for (var i = 0; i < response.Count; i++)
            {
                try
                {
                    var ldosage = new Dosage();

                    // id must parse as Int32: "42" gives DosageId 42, while "4.2" or a number
                    // beyond the Int32 range fails TryParse and skips the entry.
                    if (response[i].TryGetValue("id", out var o))
                    {
                        if (Int32.TryParse(Convert.ToString(o), out var id))
                        {
                            ldosage.DosageId = id;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("t", out o))
                    {
                        ldosage.DosageTitle = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("pid", out o))
                    {
                        ldosage.ProducerId = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("pt", out o))
                    {
                        ldosage.ProducerTitle = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    // ig follows the same rule as id: "3" gives InstructionGroup 3, "3a" skips the
                    // entry.
                    if (response[i].TryGetValue("ig", out o))
                    {
                        if (Int32.TryParse(Convert.ToString(o), out var id))
                        {
                            ldosage.InstructionGroup = id;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("ag", out o))
                    {
                        ldosage.AnalogueGroup = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    lresult.Add(ldosage);
                }
                catch
                {
                }
            }

            return lresult;
        }

        /// <summary>
        /// Builds a Pharmacy for each Response entry and stamps every one with the areaId argument,
        /// since no area key is read from this reply. Keys s, n_ru, n_uk, a_ru, a_uk, t_n_ru,
        /// t_n_uk, p and t must be present and non-null; d and x are optional. Entries failing a
        /// check are skipped, so the list may be shorter than Response.
        /// </summary>
        public static List<Pharmacy> JsonToPharmaciesList(System.Json.JsonValue jsonPharmacies, string areaId)
        {
            var lresult = new List<Pharmacy>();

            DefaultResponse deserializeObject;

            try
            {
                // Each of these parsers repeats the same deserialize, null check and tracking
                // step; only the label passed to TrackAppException differs.
                deserializeObject = JsonConvert.DeserializeObject<DefaultResponse>(jsonPharmacies.ToString());
                if (deserializeObject == null)
                {
                    GAService.GetGASInstance().TrackAppException("Deserialization Pharmacies null", new Exception("Deserialization"));

                    return lresult;
                }
            }
            catch (Exception exc)
            {
                GAService.GetGASInstance().TrackAppException("Deserialization Pharmacies",exc);

                return lresult;
            }

            var response = deserializeObject.Response;

            for (var i = 0; i < response.Count; i++)
            {
                try
                {
                    var p = new Pharmacy();

                    // s becomes SN, the integer that JsonRestsAndPharmaciesToDictionary later uses
                    // to match rests to pharmacies; a missing, null or non-integer s skips the
                    // entry.
                    if (response[i].TryGetValue("s", out var o) && o != null)
                    {
                        if (Int32.TryParse(Convert.ToString(o), out var id))
                        {
                            p.SN = id;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("n_ru", out o) && o != null)
                    {
                        p.Name.ValueRU = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("n_uk", out o) && o != null)
                    {
                        p.Name.ValueUK = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("a_ru", out o) && o != null)
                    {
                        p.Address.ValueRU = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("a_uk", out o) && o != null)
                    {
                        p.Address.ValueUK = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("t_n_ru", out o) && o != null)
                    {
                        p.TownName.ValueRU = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("t_n_uk", out o) && o != null)
                    {
                        p.TownName.ValueUK = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("p", out o) && o != null)
                    {
                        p.PhoneNumber = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    // Schedule is optional; an entry without d is still kept.
                    if (response[i].TryGetValue("d", out o) && o != null)
                    {
                        p.Schedule = Convert.ToString(o);
                    }

                    // x is optional, but when present it must be an object holding t and n that
                    // both deserialize as doubles; otherwise the continue drops the whole
                    // pharmacy. t is passed as LatLng's first argument, latitude, and n as its
                    // second, longitude.
                    if (response[i].TryGetValue("x", out o) && o != null)
                    {
                        var location = JsonConvert.DeserializeObject<Dictionary<string, object>>(o.ToString());

                        // This lookup reassigns o; that is harmless because o is read again from
                        // the top-level entry before its next use.
                        if (location.TryGetValue("t", out o) && location.TryGetValue("n", out var longitude))
                        {
                            try
                            {
                                p.Location = new LatLng(JsonConvert.DeserializeObject<double>(o.ToString()), JsonConvert.DeserializeObject<double>(longitude.ToString()));
                            }
                            catch
                            {
                                continue;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }

                    // The top-level t is the town id, a different field from the t inside x.
                    if (response[i].TryGetValue("t", out o) && o != null)
                    {
                        p.TownId = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    // AreaId comes from the caller's argument, not from the JSON.
                    p.AreaId = areaId;

                    lresult.Add(p);
                }
                catch
                {
                }
            }

            return lresult;
        }

        /// <summary>
        /// Parses the same pharmacy entries as JsonToPharmaciesList, but takes each area id from
        /// a_id and groups pharmacies by it. For example entries with a_id "5", "5", "7" give {"5":
        /// [first, second], "7": [third]}, each list in response order. An entry failing any
        /// required key, a_id included, joins no group.
        /// </summary>
        public static Dictionary<string, List<Pharmacy>> JsonToPharmaciesByAreaDictionary(System.Json.JsonValue jsonPharmacies)
        {
            var lresult = new Dictionary<string, List<Pharmacy>>();

            DefaultResponse deserializeObject;

            try
            {
                deserializeObject = JsonConvert.DeserializeObject<DefaultResponse>(jsonPharmacies.ToString());
                if (deserializeObject == null)
                {
                    GAService.GetGASInstance().TrackAppException("Deserialization PharmaciesA null", new Exception("Deserialization"));

                    return lresult;
                }
            }
            catch (Exception exc)
            {
                GAService.GetGASInstance().TrackAppException("Deserialization PharmaciesA",exc);

                return lresult;
            }

            var response = deserializeObject.Response;

            for (var i = 0; i < response.Count; i++)
            {
                try
                {
                    var p = new Pharmacy();

                    if (response[i].TryGetValue("s", out var o) && o != null)
                    {
                        if (Int32.TryParse(Convert.ToString(o), out var id))
                        {
                            p.SN = id;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("n_ru", out o) && o != null)
                    {
                        p.Name.ValueRU = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("n_uk", out o) && o != null)
                    {
                        p.Name.ValueUK = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("a_ru", out o) && o != null)
                    {
                        p.Address.ValueRU = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("a_uk", out o) && o != null)
                    {
                        p.Address.ValueUK = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("t_n_ru", out o) && o != null)
                    {
                        p.TownName.ValueRU = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("t_n_uk", out o) && o != null)
                    {
                        p.TownName.ValueUK = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("p", out o) && o != null)
                    {
                        p.PhoneNumber = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("d", out o) && o != null)
                    {
                        p.Schedule = Convert.ToString(o);
                    }

                    if (response[i].TryGetValue("x", out o) && o != null)
                    {
                        var location = JsonConvert.DeserializeObject<Dictionary<string, object>>(o.ToString());

                        if (location.TryGetValue("t", out o) && location.TryGetValue("n", out var longitude))
                        {
                            try
                            {
                                p.Location = new LatLng(JsonConvert.DeserializeObject<double>(o.ToString()), JsonConvert.DeserializeObject<double>(longitude.ToString()));
                            }
                            catch
                            {
                                continue;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }

                    if (response[i].TryGetValue("t", out o) && o != null)
                    {
                        p.TownId = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("a_id", out o) && o != null)
                    {
                        p.AreaId = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    // The first pharmacy of an area creates its list; later ones append to it.
                    if (lresult.TryGetValue(p.AreaId, out var areaPharmacies))
                    {
                        areaPharmacies.Add(p);
                    }
                    else
                    {
                        lresult.Add(p.AreaId, new List<Pharmacy> {p});
                    }
                }
                catch
                {
                }
            }

            return lresult;
        }

        /// <summary>
        /// Reads pharmacy_goods and rests from the first Response entry, links each rest to a goods
        /// record by code and each rests block to a caller-supplied pharmacy by SN, then splits the
        /// matches by region. The return value holds every matched pharmacy in the region's area,
        /// pharmaciesAndRestsOfTown those of the selected town, and nearbyTownNameToInfo the others
        /// grouped by town name. All three are fresh dictionaries and come back empty on any early
        /// exit.
        /// </summary>
        public static Dictionary<Pharmacy, List<Rest>> JsonRestsAndPharmaciesToDictionary(System.Json.JsonValue jsonRests, List<Pharmacy> pharmacies, Region region, out Dictionary<Pharmacy, List<Rest>> pharmaciesAndRestsOfTown, out Dictionary<string, NearbyTownInfo> nearbyTownNameToInfo, Action noPharmaciesDialog = null)
        {
            DefaultResponse deserializeObject;


            var goodsCodeToGoodsInfo = new Dictionary<int, PharmacyGoods>();

            // ToDictionary runs before any try and throws if pharmacies is null or two pharmacies
            // share an SN, so the caller must pass a non-null list with distinct SN values. A
            // rests block whose s is absent from this map is ignored.
            var snToPharmacy = pharmacies.Select(pharmacy => new {pharmacy.SN, pharmacy}).ToDictionary(kvp => kvp.SN, kvp => kvp.pharmacy);

            var pharmaciesAndRests = new Dictionary<Pharmacy, List<Rest>>();

            pharmaciesAndRestsOfTown = new Dictionary<Pharmacy, List<Rest>>();

            nearbyTownNameToInfo = new Dictionary<string, NearbyTownInfo>();

            try
            {
                deserializeObject = JsonConvert.DeserializeObject<DefaultResponse>(jsonRests.ToString());
                if (deserializeObject == null)
                {
                    GAService.GetGASInstance().TrackAppException("Deserialization Rests null", new Exception("Deserialization"));

                    return pharmaciesAndRests;
                }
            }
            catch (Exception exc)
            {
                GAService.GetGASInstance().TrackAppException("Deserialization Rests", exc);

                return pharmaciesAndRests;
            }

            var response = deserializeObject.Response[0];

            var goodsJsonList = new List<Dictionary<string, object>>();
            var restsJsonList = new List<Dictionary<string, object>>();

            // Both pharmacy_goods and rests must be present and non-null, or the method returns
            // with nothing matched. These DeserializeObject calls are outside any try, so a value
            // that is not an array of objects throws out of the method.
            if (response.TryGetValue("pharmacy_goods", out var o) && o != null)
            {
                goodsJsonList = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(o.ToString());
            }
            else
            {
                return pharmaciesAndRests;
            }

            if (response.TryGetValue("rests", out o) && o != null)
            {
                restsJsonList = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(o.ToString());
            }
            else
            {
                return pharmaciesAndRests;
            }



            // An error_message key, or an empty goods or rests array, ends the parse early, but
            // only when the callback runs without throwing. noPharmaciesDialog defaults to null,
            // so calling it with no callback throws. The exception is tracked and parsing then
            // carries on over the lists.
            if (response.TryGetValue("error_message", out o) || goodsJsonList.Count == 0 || restsJsonList.Count == 0)
            {
                try
                {
                    noPharmaciesDialog();
                    return pharmaciesAndRests;
                }
                catch (Exception e)
                {
                    GAService.GetGASInstance().TrackAppException("noPharmaciesFoundDialog", e);
                }
            }

            // First pass: index goods by their integer code c so that the rest entries below can
            // find them. c and id must parse as integers and n and p must be non-null, else the
            // goods entry is skipped.
            for (var i = 0; i < goodsJsonList.Count; i++)
            {
                try
                {
                    var goods = new PharmacyGoods();

                    if (goodsJsonList[i].TryGetValue("c", out o) && o != null)
                    {
                        if (Int32.TryParse(Convert.ToString(o), out var code))
                        {
                            goods.Code = code;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }

                    if (goodsJsonList[i].TryGetValue("id", out o) && o != null)
                    {
                        if (Int32.TryParse(Convert.ToString(o), out var id))
                        {
                            goods.DosageId = id;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }

                    if (goodsJsonList[i].TryGetValue("n", out o) && o != null)
                    {
                        goods.Name = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (goodsJsonList[i].TryGetValue("p", out o) && o != null)
                    {
                        goods.Producer = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    // Dictionary.Add throws on a repeated code; the empty catch then drops the
                    // later entry, so the first goods record with a given code is the one kept.
                    goodsCodeToGoodsInfo.Add(goods.Code, goods);
                }
                catch
                {
                }
            }

            // Second pass: each rests entry names a pharmacy by s, a map zoom z and an inner rest
            // array; all three are required.
            for (var i = 0; i < restsJsonList.Count; i++)
            {
                try
                {
                    // One condition covers four exits: s missing, s null, s not an integer, or no
                    // pharmacy with that SN among those passed in. Short-circuit evaluation means
                    // id is looked up only after TryParse succeeded.
                    if (!restsJsonList[i].TryGetValue("s", out o) || o == null || !Int32.TryParse(Convert.ToString(o), out var id) || !snToPharmacy.TryGetValue(id, out var pharmacy))
                    {
                        continue;
                    }

                    int zoom;

                    if (restsJsonList[i].TryGetValue("z", out o) && o != null)
                    {
                        if (Int32.TryParse(Convert.ToString(o), out var d))
                        {
                            zoom = d;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }

                    var restsJson = new List<Dictionary<string, object>>();

                    if (restsJsonList[i].TryGetValue("rest", out o) && o != null)
                    {
                        try
                        {
                            // The inner rest value is turned back into text and parsed again; a
                            // failure here skips only this pharmacy's block.
                            restsJson = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(Convert.ToString(o));
                        }
                        catch
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }

                    var rests = new List<Rest>();

                    for (var j = 0; j < restsJson.Count; j++)
                    {
                        try
                        {
                            var rest = new Rest();

                            // c links a rest to a goods record. A rest with no c is still kept,
                            // without a PharmacyGood; a c that is not an integer or is not among
                            // the parsed goods skips the rest.
                            if (restsJson[j].TryGetValue("c", out o) && o != null)
                            {
                                if (Int32.TryParse(Convert.ToString(o), out var code) && goodsCodeToGoodsInfo.TryGetValue(code, out var goods))
                                {
                                    rest.PharmacyGood = goods;
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            // Prices p and pr are optional and are handed as strings to the Price
                            // constructor.
                            if (restsJson[j].TryGetValue("p", out o) && o != null)
                            {
                                rest.Price = new Price(Convert.ToString(o));
                            }

                            if (restsJson[j].TryGetValue("pr", out o) && o != null)
                            {
                                rest.ReservePrice = new Price(Convert.ToString(o));
                            }

                            // qr is parsed with the invariant culture after ComaToDot, then
                            // floored: "3.9" gives 3 and "-1.5" gives -2. A value that fails to
                            // parse leaves ReserveQuantity as Rest set it up.
                            if (restsJson[j].TryGetValue("qr", out o) && o != null)
                            {
                                if (Double.TryParse(Convert.ToString(o).ComaToDot(), NumberStyles.Number, CultureInfo.InvariantCulture, out var d))
                                {
                                    rest.ReserveQuantity = (int) Math.Floor(d);
                                }
                            }

                            rests.Add(rest);
                        }
                        catch
                        {
                        }
                    }

                    // A pharmacy whose block yielded no rests is left out of every result.
                    if (rests.Count > 0)
                    {
                        // rests is passed by ref, so Sorts.ByPrice may replace the list; what is
                        // stored is whatever rests holds after the call.
                        Sorts.ByPrice(ref rests);

                        // Zoom comes from the rests block, not from the pharmacy reply, and is set
                        // only on pharmacies that got at least one rest.
                        pharmacy.Zoom = zoom;

                        // A pharmacy counts when its AreaId equals the region's, or for any area
                        // when FormattedAddress equals the literal shown. Within that set,
                        // region.Id "0" sends every pharmacy both to the town dictionary and to
                        // the nearby groups; otherwise, with region.Id "12", a pharmacy with
                        // TownId "12" goes to the town dictionary and one with TownId "15" to the
                        // nearby groups.
                        if (pharmacy.AreaId == region.AreaId || region.FormattedAddress == "Украина")
                        {
                            // Add throws if the same pharmacy comes again in a later rests block;
                            // the outer empty catch then drops the repeat, though Zoom has already
                            // been set from it.
                            pharmaciesAndRests.Add(pharmacy, rests);
                            
                            if (region.Id == "0")
                            {
                                pharmaciesAndRestsOfTown.Add(pharmacy, rests);
                                AddToNearbyTownInfo(nearbyTownNameToInfo, pharmacy, rests, region);
                            }
                            else if (pharmacy.TownId == region.Id)
                            {
                                pharmaciesAndRestsOfTown.Add(pharmacy, rests);
                            }
                            else
                            {
                                AddToNearbyTownInfo(nearbyTownNameToInfo, pharmacy, rests, region);
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            return pharmaciesAndRests;
        }

        /// <summary>
        /// Groups a pharmacy under its town name; TownName serves as the string key through its
        /// conversion to string. The first pharmacy of a town creates the NearbyTownInfo and fixes
        /// its Location and Distance from that pharmacy; later pharmacies of the same town only add
        /// their rests.
        /// </summary>
        private static void AddToNearbyTownInfo(Dictionary<string, NearbyTownInfo> nearbyTownNameToInfo, Pharmacy currentPharmacy, List<Rest> restsList, Region region)
        {
            if (nearbyTownNameToInfo.TryGetValue(currentPharmacy.TownName, out var info))
            {
                info.PharmaciesAndRests.Add(currentPharmacy, restsList);
            }
            else
            {
                var nearbyTownInfo = new NearbyTownInfo
                {
                    TownName = currentPharmacy.TownName,
                    Location = currentPharmacy.Location,
                    PharmaciesAndRests = new Dictionary<Pharmacy, List<Rest>>()
                };

                nearbyTownInfo.PharmaciesAndRests.Add(currentPharmacy, restsList);

                // Distance is measured with DistanceTo from the exact place when
                // region.IsPrecisePlace is set, otherwise from the city center.
                nearbyTownInfo.Distance = region.IsPrecisePlace ? region.PreciseLocation.DistanceTo(nearbyTownInfo.Location) : region.CityCenter.DistanceTo(nearbyTownInfo.Location);

                nearbyTownNameToInfo.Add(currentPharmacy.TownName, nearbyTownInfo);
            }
        }

        /// <summary>
        /// Returns null when deserialization fails, Response is empty or the first entry has
        /// error_message; otherwise a list of groups, empty if groups is missing. searchRequest
        /// only labels the tracked exception.
        /// </summary>
        public static List<Group> JsonToGroupsList(System.Json.JsonValue jsonAnalogues, string searchRequest)
        {
            DefaultResponse deserializeObject;

            try
            {
                deserializeObject = JsonConvert.DeserializeObject<DefaultResponse>(jsonAnalogues.ToString());
                if (deserializeObject == null)
                {
                    GAService.GetGASInstance().TrackAppException("Deserialization Analogues null", new Exception("Deserialization"));

                    return null;
                }
            }
            catch (Exception exc)
            {
                GAService.GetGASInstance().TrackAppException("Deserialization Analogues " + searchRequest, exc);

                return null;
            }

            // This check comes before Response[0] is read, so an empty Response yields null.
            if (deserializeObject.Response.Count == 0)
            {
                return null;
            }

            var response = deserializeObject.Response[0];

            var lgroups = new List<Group>();

            // error_message is tested only for presence; its text is not read.
            if (response.TryGetValue("error_message", out var o))
            {
                return null;
            }

            if (response.TryGetValue("groups", out o))
            {
                // Outside the per-group try: a groups value that is not an array of objects throws
                // out of the method.
                var analoguesGroups = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(o.ToString());

                for (var i = 0; i < analoguesGroups.Count; i++)
                {
                    try
                    {
                        var lgroup = new Group();

                        if (analoguesGroups[i].TryGetValue("title", out o))
                        {
                            lgroup.Title = Convert.ToString(o);
                        }

                        // A group is added only when it has a goods key, so a group with a title
                        // but no goods is dropped, while an empty goods array still adds the group
                        // with an empty list.
                        if (analoguesGroups[i].TryGetValue("goods", out o))
                        {
                            lgroup.Goods = new List<Goods>();
                            
                            var goodsJsonList = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(o.ToString());
                    
                            for (var j = 0; j < goodsJsonList.Count; j++)
                            {
                                try
                                {
                                    var goods = new Goods();

                                    // Every goods key is optional. id is skipped when absent but,
                                    // when present and not an integer, drops that goods entry.
                                    if (goodsJsonList[j].TryGetValue("id", out o))
                                    {
                                        if (Int32.TryParse(Convert.ToString(o), out var id))
                                        {
                                            goods.DosageId = id;
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }

                                    if (goodsJsonList[j].TryGetValue("mid", out o))
                                    {
                                        goods.MedicineId = Convert.ToString(o);
                                    }

                                    if (goodsJsonList[j].TryGetValue("mn", out o))
                                    {
                                        goods.MedicineName = Convert.ToString(o);
                                    }

                                    if (goodsJsonList[j].TryGetValue("n", out o))
                                    {
                                        goods.DosageName = Convert.ToString(o);
                                    }

                                    if (goodsJsonList[j].TryGetValue("p", out o))
                                    {
                                        goods.DosageProducer = Convert.ToString(o);
                                    }

                                    if (goodsJsonList[j].TryGetValue("pr", out o))
                                    {
                                        goods.DosagePrice = new Price(Convert.ToString(o));
                                    }

                                    lgroup.Goods.Add(goods);
                                }
                                catch
                                {
                                }
                            }
                            
                            // An exception in one goods entry is caught inside the inner loop, so
                            // the group is still added with the goods that did parse; a goods
                            // value that is not an array throws into the outer catch and drops the
                            // group.
                            lgroups.Add(lgroup);
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return lgroups;
        }

        /// <summary>
        /// Returns null when deserialization fails or error_message is present; otherwise an
        /// Instruction holding whichever of t, p, i, ac, at, g, html, cg and na are present, none
        /// required. imageUrl is set from image and otherwise stays null, including on every early
        /// return.
        /// </summary>
        public static Instruction JsonToInstruction(System.Json.JsonValue jsonInstruction, string searchRequest, out string imageUrl)
        {
            imageUrl = null;
            DefaultResponse deserializeObject;

            try
            {
                deserializeObject = JsonConvert.DeserializeObject<DefaultResponse>(jsonInstruction.ToString());
                if (deserializeObject == null)
                {
                    GAService.GetGASInstance().TrackAppException("Deserialization Instruction null", new Exception("Deserialization"));

                    return null;
                }
            }
            catch (Exception exc)
            {
                GAService.GetGASInstance().TrackAppException("Deserialization Instruction " + searchRequest, exc);

                return null;
            }

            var response = deserializeObject.Response[0];

            if (response.TryGetValue("error_message", out var o))
            {
                return null;
            }


            var instruction = new Instruction();


            if (response.TryGetValue("t", out o))
            {
                instruction.MedicineTitle = Convert.ToString(o);
            }

            if (response.TryGetValue("p", out o))
            {
                instruction.MedicineManufacturer = Convert.ToString(o);
            }

            if (response.TryGetValue("i", out o))
            {
                instruction.MedicineInternationalTitle = Convert.ToString(o);
            }

            if (response.TryGetValue("ac", out o))
            {
                instruction.ATCCode = Convert.ToString(o);
            }

            if (response.TryGetValue("at", out o))
            {
                instruction.ATCTitle = Convert.ToString(o);
            }

            if (response.TryGetValue("g", out o))
            {
                instruction.PharmacologicalGroup = Convert.ToString(o);
            }

            if (response.TryGetValue("html", out o))
            {
                instruction.Html = Convert.ToString(o);
            }

            if (response.TryGetValue("cg", out o))
            {
                instruction.Name1 = Convert.ToString(o);
            }

            if (response.TryGetValue("na", out o))
            {
                instruction.Name2 = Convert.ToString(o);
            }

            if (response.TryGetValue("image", out o))
            {
                imageUrl = Convert.ToString(o);
            }
            
            return instruction;
        }

        /// <summary>
        /// Parses a region from the first Response entry through DefaultResponseToRegion; returns
        /// null on deserialization failure.
        /// </summary>
        public static Region JsonToRegion(System.Json.JsonValue jsonRegion)
        {
            DefaultResponse deserializeObject;

            try
            {
                deserializeObject = JsonConvert.DeserializeObject<DefaultResponse>(jsonRegion.ToString());
                if (deserializeObject == null)
                {
                    GAService.GetGASInstance().TrackAppException("Deserialization Region null", new Exception("Deserialization"));

                    return null;
                }
            }
            catch (Exception exc)
            {
                GAService.GetGASInstance().TrackAppException("Deserialization Region",exc);

                return null;
            }

            var response = deserializeObject.Response[0];

            return DefaultResponseToRegion(response);
        }

        /// <summary>
        /// Does what the one-argument overload does and also writes the addr value into
        /// userAddress. On deserialization failure it returns null before touching userAddress, so
        /// the caller's string keeps its previous value; a reply without addr sets it to the empty
        /// string.
        /// </summary>
        public static Region JsonToRegion(System.Json.JsonValue jsonRegion, ref string userAddress)
        {
            DefaultResponse deserializeObject;

            try
            {
                deserializeObject = JsonConvert.DeserializeObject<DefaultResponse>(jsonRegion.ToString());
                if (deserializeObject == null)
                {
                    GAService.GetGASInstance().TrackAppException("Deserialization Region null", new Exception("Deserialization"));

                    return null;
                }
            }
            catch (Exception exc)
            {
                GAService.GetGASInstance().TrackAppException("Deserialization Region", exc);

                return null;
            }

            var response = deserializeObject.Response[0];

            var region = DefaultResponseToRegion(response);

            userAddress = DefaultResponseToUserAddress(response);

            return region;
        }

        /// <summary>
        /// Every key is optional. x fills Northeast and y Southwest, each an object with t as
        /// latitude and n as longitude. Inside x and y the indexer is used, so a missing t or n
        /// throws KeyNotFoundException, and with no try here the exception leaves through
        /// JsonToRegion to its caller.
        /// </summary>
        private static Region DefaultResponseToRegion(Dictionary<string, object> response)
        {
            var region = new Region();

            if (response.TryGetValue("id", out var o))
            {
                region.Id = Convert.ToString(o);
            }

            if (response.TryGetValue("a", out o))
            {
                region.AreaName = Convert.ToString(o);
            }

            if (response.TryGetValue("t", out o))
            {
                region.TownName = Convert.ToString(o);
            }

            if (response.TryGetValue("x", out o))
            {
                var northeast = JsonConvert.DeserializeObject<Dictionary<string, object>>(o.ToString());

                region.Northeast = new LatLng(JsonConvert.DeserializeObject<double>(northeast["t"].ToString()), JsonConvert.DeserializeObject<double>(northeast["n"].ToString()));
            }

            if (response.TryGetValue("y", out o))
            {
                var southwest = JsonConvert.DeserializeObject<Dictionary<string, object>>(o.ToString());
                region.Southwest = new LatLng(JsonConvert.DeserializeObject<double>(southwest["t"].ToString()), JsonConvert.DeserializeObject<double>(southwest["n"].ToString()));
            }

            if (response.TryGetValue("a_id", out o))
            {
                region.AreaId = Convert.ToString(o);
            }

            return region;
        }

        /// <summary>
        /// Falls back to the empty string when addr is missing.
        /// </summary>
        private static string DefaultResponseToUserAddress(Dictionary<string, object> response)
        {
            var userAddress = string.Empty;

            if (response.TryGetValue("addr", out var o))
            {
                userAddress = Convert.ToString(o);
            }

            return userAddress;
        }

        /// <summary>
        /// Returns request_id and fills towns from the town_items array of the first Response
        /// entry. No town key is required: an entry with none of them still adds a Region holding
        /// only what new Region() set up.
        /// </summary>
        public static string JsonToTowns(System.Json.JsonValue jsonTypeAheadTowns, out List<Region> towns)
        {
            var requestId = String.Empty;

            towns = new List<Region>();

            DefaultResponse deserializeObject;

            try
            {
                deserializeObject = JsonConvert.DeserializeObject<DefaultResponse>(jsonTypeAheadTowns.ToString());
                if (deserializeObject == null)
                {
                    GAService.GetGASInstance().TrackAppException("Deserialization TypeAheadTowns null", new Exception("Deserialization"));

                    return requestId;
                }
            }
            catch (Exception exc)
            {
                GAService.GetGASInstance().TrackAppException("Deserialization TypeAheadTowns",exc);

                return requestId;
            }

            var response = deserializeObject.Response[0];

            if (response.TryGetValue("request_id", out var o))
            {
                requestId = Convert.ToString(o);
            }
            else
            {
                return requestId;
            }

            if (response.TryGetValue("town_items", out o))
            {
                List<Dictionary<string, object>> townItems;
               
                // A town_items value that is not an array of objects returns the request_id with
                // an empty towns list.
                try
                {
                    townItems = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(o.ToString());
                }
                catch
                {
                    return requestId;
                }
                
                for (var i = 0; i < townItems.Count; i++)
                {
                    try
                    {
                        var region = new Region();

                        if (townItems[i].TryGetValue("id", out o))
                        {
                            region.Id = Convert.ToString(o);
                        }

                        if (townItems[i].TryGetValue("a", out o))
                        {
                            region.AreaName = Convert.ToString(o);
                        }

                        if (townItems[i].TryGetValue("n", out o))
                        {
                            region.TownName = Convert.ToString(o);
                        }

                        // Here x fills Southwest and y Northeast. A corner object missing t or n
                        // leaves that corner unset, while a non-numeric t or n throws and the
                        // empty catch drops the whole town.
                        if (townItems[i].TryGetValue("x", out o))
                        {
                            var southwest = JsonConvert.DeserializeObject<Dictionary<string, object>>(o.ToString());

                            if (southwest.TryGetValue("t", out o) && southwest.TryGetValue("n", out var longitude))
                            {
                                region.Southwest = new LatLng(JsonConvert.DeserializeObject<double>(o.ToString()), JsonConvert.DeserializeObject<double>(longitude.ToString()));
                            }
                        }

                        if (townItems[i].TryGetValue("y", out o))
                        {
                            var northeast = JsonConvert.DeserializeObject<Dictionary<string, object>>(o.ToString());

                            if (northeast.TryGetValue("t", out o) && northeast.TryGetValue("n", out var longitude))
                            {
                                region.Northeast = new LatLng(JsonConvert.DeserializeObject<double>(o.ToString()), JsonConvert.DeserializeObject<double>(longitude.ToString()));
                            }
                        }

                        if (townItems[i].TryGetValue("a_id", out o))
                        {
                            region.AreaId = Convert.ToString(o);
                        }

                        towns.Add(region);
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                return requestId;
            }

            return requestId;
        }

        /// <summary>
        /// Follows the same flow as the request_id overload of JsonToTowns but reads address_items:
        /// n becomes PreciseAddress, t the TownName and x, with t and n, the PreciseLocation. All
        /// three keys are optional, so each entry that does not throw adds a Region.
        /// </summary>
        public static string JsonToAddresses(System.Json.JsonValue jsonTypeAheadAddresses, out List<Region> addresses)
        {
            var requestId = String.Empty;

            addresses = new List<Region>();

            DefaultResponse deserializeObject;

            try
            {
                deserializeObject = JsonConvert.DeserializeObject<DefaultResponse>(jsonTypeAheadAddresses.ToString());
                if (deserializeObject == null)
                {
                    GAService.GetGASInstance().TrackAppException("Deserialization TypeAheadTowns null", new Exception("Deserialization"));

                    return requestId;
                }
            }
            catch (Exception exc)
            {
                GAService.GetGASInstance().TrackAppException("Deserialization TypeAheadTowns", exc);

                return requestId;
            }

            var response = deserializeObject.Response[0];

            if (response.TryGetValue("request_id", out var o))
            {
                requestId = Convert.ToString(o);
            }
            else
            {
                return requestId;
            }

            if (response.TryGetValue("address_items", out o))
            {
                List<Dictionary<string, object>> addressItems;

                try
                {
                    addressItems = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(o.ToString());
                }
                catch
                {
                    return requestId;
                }

                for (var i = 0; i < addressItems.Count; i++)
                {
                    try
                    {
                        var region = new Region();

                        if (addressItems[i].TryGetValue("n", out o))
                        {
                            region.PreciseAddress = Convert.ToString(o);
                        }

                        if (addressItems[i].TryGetValue("t", out o))
                        {
                            region.TownName = Convert.ToString(o);
                        }
                        
                        if (addressItems[i].TryGetValue("x", out o))
                        {
                            var location = JsonConvert.DeserializeObject<Dictionary<string, object>>(o.ToString());

                            if (location.TryGetValue("t", out o) && location.TryGetValue("n", out var longitude))
                            {
                                region.PreciseLocation = new LatLng(JsonConvert.DeserializeObject<double>(o.ToString()), JsonConvert.DeserializeObject<double>(longitude.ToString()));
                            }
                        }
                        
                        addresses.Add(region);
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                return requestId;
            }

            return requestId;
        }

        /// <summary>
        /// Parses town_items the same way as the request_id overload, but needs no request_id and
        /// returns the list directly; every failure path returns the list as it stands, which is
        /// empty at those points.
        /// </summary>
        public static List<Region> JsonToTowns(System.Json.JsonValue jsonTypeAheadTowns)
        {
            var towns = new List<Region>();

            DefaultResponse deserializeObject;

            try
            {
                deserializeObject = JsonConvert.DeserializeObject<DefaultResponse>(jsonTypeAheadTowns.ToString());
                if (deserializeObject == null)
                {
                    GAService.GetGASInstance().TrackAppException("Deserialization TypeAheadTowns null", new Exception("Deserialization"));

                    return towns;
                }
            }
            catch (Exception exc)
            {
                GAService.GetGASInstance().TrackAppException("Deserialization TypeAheadTowns",exc);

                return towns;
            }

            var response = deserializeObject.Response[0];
            if (response.TryGetValue("town_items", out var o))
            {
                List<Dictionary<string, object>> townItems;

                try
                {
                    townItems = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(o.ToString());
                }
                catch
                {
                    return towns;
                }
                for (var i = 0; i < townItems.Count; i++)
                {
                    try
                    {
                        var region = new Region();

                        if (townItems[i].TryGetValue("id", out o))
                        {
                            region.Id = Convert.ToString(o);
                        }

                        if (townItems[i].TryGetValue("a", out o))
                        {
                            region.AreaName = Convert.ToString(o);
                        }

                        if (townItems[i].TryGetValue("n", out o))
                        {
                            region.TownName = Convert.ToString(o);
                        }

                        if (townItems[i].TryGetValue("x", out o))
                        {
                            var southwest = JsonConvert.DeserializeObject<Dictionary<string, object>>(o.ToString());

                            if (southwest.TryGetValue("t", out o) && southwest.TryGetValue("n", out var longitude))
                            {
                                region.Southwest = new LatLng(JsonConvert.DeserializeObject<double>(o.ToString()), JsonConvert.DeserializeObject<double>(longitude.ToString()));
                            }
                        }

                        if (townItems[i].TryGetValue("y", out o))
                        {
                            var northeast = JsonConvert.DeserializeObject<Dictionary<string, object>>(o.ToString());

                            if (northeast.TryGetValue("t", out o) && northeast.TryGetValue("n", out var longitude))
                            {
                                region.Northeast = new LatLng(JsonConvert.DeserializeObject<double>(o.ToString()), JsonConvert.DeserializeObject<double>(longitude.ToString()));
                            }
                        }

                        if (townItems[i].TryGetValue("a_id", out o))
                        {
                            region.AreaId = Convert.ToString(o);
                        }

                        towns.Add(region);
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                return towns;
            }

            return towns;
        }

        /// <summary>
        /// Returns null when deserialization fails, throws TException with the server message when
        /// error_message is present, and otherwise returns a UserProfile filled from whichever
        /// fields are present. Callers must handle both the null and the exception.
        /// </summary>
        public static UserProfile JsonToUserProfile(System.Json.JsonValue jsonAuthorize)
        {
            var userProfile = new UserProfile();

            DefaultResponse deserializeObject;

            try
            {
                deserializeObject = JsonConvert.DeserializeObject<DefaultResponse>(jsonAuthorize.ToString());
                if (deserializeObject == null)
                {
                    GAService.GetGASInstance().TrackAppException("Deserialization Authorize null", new Exception("Deserialization"));

                    return null;
                }
            }
            catch (Exception exc)
            {
                GAService.GetGASInstance().TrackAppException("Deserialization Authorize", exc);

                return null;
            }

            var response = deserializeObject.Response[0];

            // Unlike the null case, a server error is not tracked but thrown, so it reaches the
            // caller.
            if (response.TryGetValue("error_message", out var o))
            {
                throw new TException(Convert.ToString(o));
            }

            if (response.TryGetValue("id", out o))
            {
                userProfile.Id = Convert.ToString(o);
            }
            if (response.TryGetValue("email", out o))
            {
                userProfile.Email = Convert.ToString(o);
            }
            if (response.TryGetValue("name", out o))
            {
                userProfile.Name = Convert.ToString(o);
            }
            if (response.TryGetValue("sex", out o))
            {
                userProfile.Sex = Convert.ToString(o);
            }
            if (response.TryGetValue("photo", out o))
            {
                userProfile.Photo = Convert.ToString(o);
            }
            if (response.TryGetValue("photobig", out o))
            {
                userProfile.PhotoBig = Convert.ToString(o);
            }
            if (response.TryGetValue("birthdate", out o))
            {
                // birthdate must match yyyy-MM-dd HH:mm:ss exactly; a value in another layout, or
                // a date without the time part, leaves Birthdate unset without error.
                if (DateTime.TryParseExact(Convert.ToString(o), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
                {
                    userProfile.Birthdate = dt;
                }
            }
            if (response.TryGetValue("phone", out o))
            {
                userProfile.Phone = Convert.ToString(o);
            }

            return userProfile;
        }

        /// <summary>
        /// Builds medicines from every Response entry with id and n_ru required and n_uk optional.
        /// Differs from the type-ahead overload by taking names from explicit per-language keys,
        /// ignoring the device culture, and returning the list without a request_id.
        /// </summary>
        public static List<MedicineItem> JsonToMedicinesList(System.Json.JsonValue jsonSearchHistory)
        {
            var medicineItems = new List<MedicineItem>();

            DefaultResponse deserializeObject;

            try
            {
                deserializeObject = JsonConvert.DeserializeObject<DefaultResponse>(jsonSearchHistory.ToString());
                if (deserializeObject == null)
                {
                    GAService.GetGASInstance().TrackAppException("Deserialization MedicinesList null", new Exception("Deserialization"));

                    return medicineItems;
                }
            }
            catch (Exception exc)
            {
                GAService.GetGASInstance().TrackAppException("Deserialization MedicinesList",exc);

                return medicineItems;
            }

            for (var i = 0; i < deserializeObject.Response.Count; i++)
            {
                try
                {
                    var medicine = new MedicineItem();

                    if (deserializeObject.Response[i].TryGetValue("id", out var o))
                    {
                        medicine.MedicineId = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (deserializeObject.Response[i].TryGetValue("n_ru", out o))
                    {
                        medicine.MedicineName.ValueRU = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (deserializeObject.Response[i].TryGetValue("n_uk", out o))
                    {
                        medicine.MedicineName.ValueUK = Convert.ToString(o);
                    }

                    medicineItems.Add(medicine);
                }
                catch
                {
                }
            }
            return medicineItems;
        }

        /// <summary>
        /// Reads sn from the first Response entry as a JSON array of integers. A missing sn gives
        /// an empty list; this DeserializeObject is outside any try, so an sn value that is not an
        /// integer array throws out of the method.
        /// </summary>
        public static List<int> JsonToFavoriteSNList(System.Json.JsonValue jsonSNs)
        {
            var lSNs = new List<int>();

            DefaultResponse deserializeObject;

            try
            {
                deserializeObject = JsonConvert.DeserializeObject<DefaultResponse>(jsonSNs.ToString());
                if (deserializeObject == null)
                {
                    GAService.GetGASInstance().TrackAppException("Deserialization Favorite SN null", new Exception("Deserialization"));

                    return lSNs;
                }
            }
            catch (Exception exc)
            {
                GAService.GetGASInstance().TrackAppException("Deserialization Favorite SN", exc);

                return lSNs;
            }

            if (deserializeObject.Response[0].TryGetValue("sn", out var o))
            {
                lSNs = JsonConvert.DeserializeObject<List<int>>(Convert.ToString(o));
            }
            
            return lSNs;
        }

        /// <summary>
        /// Builds one ReserveInfo per Response entry from its line items in Details, its reserve
        /// fields and an embedded Pharmacy parsed with the same keys and rules as
        /// JsonToPharmaciesList, minus AreaId. A missing or unparseable required field skips the
        /// whole reserve.
        /// </summary>
        public static List<ReserveInfo> JsonToReservesInfos(System.Json.JsonValue jsonReserveInfos)
        {
            var reserveInfos = new List<ReserveInfo>();

            DefaultResponse deserializeObject;

            try
            {
                deserializeObject = JsonConvert.DeserializeObject<DefaultResponse>(jsonReserveInfos.ToString());
                if (deserializeObject == null)
                {
                    GAService.GetGASInstance().TrackAppException("Deserialization Reserve Infos null", new Exception("Deserialization"));

                    return reserveInfos;
                }
            }
            catch (Exception exc)
            {
                GAService.GetGASInstance().TrackAppException("Deserialization Reserve Infos", exc);

                return reserveInfos;
            }

            var response = deserializeObject.Response;

            for (var i = 0; i < response.Count; i++)
            {
                try
                {
                    var reserveItem = new ReserveInfo();

                    // Details is parsed first. If it is not an array of objects, the exception
                    // reaches the outer catch and the reserve is dropped; a reserve without
                    // Details is still kept.
                    if (response[i].TryGetValue("Details", out var o))
                    {
                        var details = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(o.ToString());

                        for (var j = 0; j < details.Count; j++)
                        {
                            var detail = new ReserveInfo.Detail();

                            // A detail is appended only if InnerCode, Name, Producer, Price, Qty
                            // and NeedOrder are all present and parse; a failing detail is dropped
                            // silently without skipping the reserve.
                            if (details[j].TryGetValue("InnerCode", out var innerCodeValue) && Int32.TryParse(Convert.ToString(innerCodeValue), out var innerCode))
                            {
                                detail.InnerCode = innerCode;

                                if (details[j].TryGetValue("Name", out var name))
                                {
                                    detail.Name = Convert.ToString(name);

                                    if (details[j].TryGetValue("Producer", out var producer))
                                    {
                                        detail.Producer = Convert.ToString(producer);

                                        // Price goes through ComaToDot and is parsed as a double
                                        // with the invariant culture, where the decimal separator
                                        // is '.'; for example "12.50" gives 12.5.
                                        if (details[j].TryGetValue("Price", out var priceValue) && priceValue != null && Double.TryParse(Convert.ToString(priceValue).ComaToDot(), NumberStyles.Number, CultureInfo.InvariantCulture, out var price))
                                        {
                                            detail.PriceValue = price;

                                            if (details[j].TryGetValue("Qty", out var quantityValue) && quantityValue != null && Int32.TryParse(Convert.ToString(quantityValue), out var quantity))
                                            {
                                                detail.Quantity = quantity;

                                                // Boolean.TryParse accepts true or false in any
                                                // letter case, so a JSON true, which
                                                // Convert.ToString renders as "True", parses, while
                                                // 1 or "yes" do not and the detail is dropped.
                                                if (details[j].TryGetValue("NeedOrder", out var needOrderValue) && Boolean.TryParse(Convert.ToString(needOrderValue), out var needOrder))
                                                {
                                                    detail.NeedOrder = needOrder;

                                                    reserveItem.Details.Add(detail);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Id, Code, CodeForUser, CustomerName, CustomerPhone, CustomerEmail and
                    // Comment are required; each only needs the key, except Code.
                    if (response[i].TryGetValue("Id", out o))
                    {
                        reserveItem.Id = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    // Code must parse as Int32: "17" gives 17, "A17" skips the reserve.
                    if (response[i].TryGetValue("Code", out o) && Int32.TryParse(Convert.ToString(o), out var code))
                    {
                        reserveItem.Code = code;
                    }
                    else
                    {
                        continue;
                    }
                    
                    if (response[i].TryGetValue("CodeForUser", out o))
                    {
                        reserveItem.CodeForUser = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("CustomerName", out o))
                    {
                        reserveItem.CustomerName = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("CustomerPhone", out o))
                    {
                        reserveItem.CustomerPhone = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("CustomerEmail", out o))
                    {
                        reserveItem.CustomerEmail = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("Comment", out o))
                    {
                        reserveItem.Comment = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    // StatusMap is optional, but when present its object keys must convert to
                    // integers: a key such as "1" works, while a non-numeric key makes
                    // deserialization throw and skips the reserve.
                    if (response[i].TryGetValue("StatusMap", out o))
                    {
                        try
                        {
                            reserveItem.StatusMap = JsonConvert.DeserializeObject<Dictionary<int, string>>(o.ToString());
                        }
                        catch
                        {
                            continue;
                        }
                    }

                    if (response[i].TryGetValue("UserStatus", out o) && Int32.TryParse(Convert.ToString(o), out var s))
                    {
                        reserveItem.UserStatus = s;
                    }
                    else
                    {
                        continue;
                    }

                    // Cancel must parse as a boolean under the same rules as NeedOrder.
                    if (response[i].TryGetValue("Cancel", out o) && Boolean.TryParse(Convert.ToString(o), out var c))
                    {
                        reserveItem.Cancel = c;
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("CancelReason", out o))
                    {
                        reserveItem.CancelReason = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    // ReserveDate is required and must match yyyy-MM-dd HH:mm:ss exactly; any
                    // other layout skips the reserve.
                    if (response[i].TryGetValue("ReserveDate", out o))
                    {
                        if (DateTime.TryParseExact(Convert.ToString(o), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt))
                        {
                            reserveItem.ReserveDate = dt;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }

                    // The pharmacy fields sit at the top level of the reserve entry, beside the
                    // reserve fields.
                    var pharmacy = new Pharmacy();

                    if (response[i].TryGetValue("s", out o) && o != null)
                    {
                        if (Int32.TryParse(Convert.ToString(o), out var sn))
                        {
                            pharmacy.SN = sn;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("n_ru", out o) && o != null)
                    {
                        pharmacy.Name.ValueRU = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("n_uk", out o) && o != null)
                    {
                        pharmacy.Name.ValueUK = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("a_ru", out o) && o != null)
                    {
                        pharmacy.Address.ValueRU = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("a_uk", out o) && o != null)
                    {
                        pharmacy.Address.ValueUK = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("t_n_ru", out o) && o != null)
                    {
                        pharmacy.TownName.ValueRU = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("t_n_uk", out o) && o != null)
                    {
                        pharmacy.TownName.ValueUK = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("p", out o) && o != null)
                    {
                        pharmacy.PhoneNumber = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    if (response[i].TryGetValue("d", out o) && o != null)
                    {
                        pharmacy.Schedule = Convert.ToString(o);
                    }

                    if (response[i].TryGetValue("x", out o) && o != null)
                    {
                        var location = JsonConvert.DeserializeObject<Dictionary<string, object>>(o.ToString());

                        if (location.TryGetValue("t", out o) && location.TryGetValue("n", out var longitude))
                        {
                            try
                            {
                                pharmacy.Location = new LatLng(JsonConvert.DeserializeObject<double>(o.ToString()), JsonConvert.DeserializeObject<double>(longitude.ToString()));
                            }
                            catch
                            {
                                continue;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }

                    if (response[i].TryGetValue("t", out o) && o != null)
                    {
                        pharmacy.TownId = Convert.ToString(o);
                    }
                    else
                    {
                        continue;
                    }

                    // The reserve is added only after its pharmacy parsed completely.
                    reserveItem.Pharmacy = pharmacy;

                    reserveInfos.Add(reserveItem);
                }
                catch
                {
                }
            }

            return reserveInfos;
        }

        /// <summary>
        /// Returns the sdt value of the first Response entry as text; on deserialization failure or
        /// a missing sdt it returns the fixed string set below.
        /// </summary>
        public static string JsonToDateTimeString(System.Json.JsonValue jsonServerDateTime)
        {
            var dt = "01.01.190000:00";

            DefaultResponse deserializeObject;

            try
            {
                deserializeObject = JsonConvert.DeserializeObject<DefaultResponse>(jsonServerDateTime.ToString());
                if (deserializeObject == null)
                {
                    GAService.GetGASInstance().TrackAppException("Deserialization DateTime null", new Exception("Deserialization"));

                    return dt;
                }
            }
            catch (Exception exc)
            {
                GAService.GetGASInstance().TrackAppException("Deserialization DateTime", exc);

                return dt;
            }

            // Convert.ToString hands back the server's text as is, without checking its format.
            if (deserializeObject.Response[0].TryGetValue("sdt", out var o)) return Convert.ToString(o);
            
            return dt;
        }

        /// <summary>
        /// Throws in every failure case and returns normally only when the reply deserializes and
        /// its first entry has no error_message. A server error becomes a TException carrying the
        /// message.
        /// </summary>
        public static void JsonToError(System.Json.JsonValue json)
        {
            DefaultResponse deserializeObject;

            try
            {
                deserializeObject = JsonConvert.DeserializeObject<DefaultResponse>(json.ToString());
                if (deserializeObject == null)
                {
                    GAService.GetGASInstance().TrackAppException("Deserialization Error null", new Exception("Deserialization"));

                    // This throw is inside the try, so the catch below catches it: a null result
                    // is tracked twice, as the null case and as Deserialization Error, before a
                    // new Exception leaves the method.
                    throw new Exception();
                }
            }
            catch (Exception exc)
            {
                GAService.GetGASInstance().TrackAppException("Deserialization Error", exc);

                throw new Exception();
            }

            if (deserializeObject.Response[0].TryGetValue("error_message", out var o))
            {
                throw new TException(Convert.ToString(o));
            }
        }

        /// <summary>
        /// Returns the value field of the first Response entry, or "map" when deserialization fails
        /// or value is missing.
        /// </summary>
        public static string JsonToABTest(System.Json.JsonValue json)
        {
            DefaultResponse deserializeObject;

            try
            {
                deserializeObject = JsonConvert.DeserializeObject<DefaultResponse>(json.ToString());
                if (deserializeObject == null)
                {
                    GAService.GetGASInstance().TrackAppException("Deserialization ABTest null", new Exception("Deserialization"));

                    return "map";
                }
            }
            catch (Exception exc)
            {
                GAService.GetGASInstance().TrackAppException("Deserialization ABTest", exc);

                return "map";
            }

            if (deserializeObject.Response[0].TryGetValue("value", out var o))
            {
                return Convert.ToString(o);
            }

            return "map";
        }
    }
}
