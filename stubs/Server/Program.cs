// Stands in for the app's backend: answers under /api/mobileapp/v2/ every request VelrevelUrlBuilder builds and the cart's
// POST reserve/, each computed from data.json; users, favourites, history and reserves live in memory. Usage: Server PORT
using System.Globalization;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

var inv = CultureInfo.InvariantCulture;
var D = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
var areas = (JArray)D["areas"];
var towns = (JArray)D["towns"];
var rests = (JArray)D["rests"]; // [sn, goods code, price, reserve price (-1 = none), reserve quantity]
var users = (JArray)D["users"];
var meds = D["medicines"].ToDictionary(m => (string)m["id"]);
// Every dosage of every medicine, each given a "mid" with its medicine's id so Med(d) can find the
// medicine again.
var dos = meds.Values.SelectMany(m => m["d"].Select(d => { d["mid"] = m["id"]; return d; })).ToList();
var raw = D["pharmacies"].ToDictionary(p => (int)p["s"]);
// One flat record per pharmacy, keyed by serial "s", with the [ru, uk] pairs split and its town's
// names and area copied in; Town throws if a pharmacy names an unknown town.
var ph = raw.Values.Select(p => Town((string)p["t"]) is var t ? new JObject { ["s"] = p["s"], ["n_ru"] = p["n"][0], ["n_uk"] = p["n"][1],
    ["a_ru"] = p["a"][0], ["a_uk"] = p["a"][1], ["t_n_ru"] = t["n"][0], ["t_n_uk"] = t["n"][1], ["p"] = p["p"], ["d"] = p["d"],
    ["x"] = p["x"], ["t"] = p["t"], ["a_id"] = t["a"] } : null).ToDictionary(p => (int)p["s"]);
var addrs = raw.Values.Concat(D["addresses"]).ToList();
var store = new Dictionary<string, JArray>();
// New reserves take codes above the highest seeded one; Max throws if data.json has no reserves.
var code = D["reserves"].Max(r => (int)r["Code"]);
foreach (JObject r in D["reserves"])
{
    var u = (string)r["u"];
    // The owner only picks the in-memory list and is not kept in the record.
    r.Remove("u");
    Keep(u, r, (int)r["s"]);
}
// Per-request state, reset by the loop and read by Answer and the helpers; this holds only because
// requests are served one at a time.
var q = new Dictionary<string, string>();
string uid = null;
var L = 0; // 0 = ru, 1 = uk: index into the [ru, uk] pairs of the data

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
listener.Start();
Console.WriteLine($"Listening on http://127.0.0.1:{args[0]}/");
const string Pre = "/api/mobileapp/v2/";
while (true)
{
    var ctx = listener.GetContext();
    var req = ctx.Request;
    var status = 200;
    JToken res;
    try
    {
        var url = req.RawUrl;
        var qi = url.IndexOf('?');
        var path = qi < 0 ? url : url[..qi];
        // A repeated key keeps its first value, and a key without "=" gets "".
        q = (qi < 0 ? "" : url[(qi + 1)..]).Split('&', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Split('=', 2))
            .GroupBy(a => WebUtility.UrlDecode(a[0])).ToDictionary(g => g.Key, g => WebUtility.UrlDecode(g.First().ElementAtOrDefault(1) ?? ""));
        uid = req.Headers["UserId"];
        // Only a value starting with lower-case "u" picks Ukrainian; anything else, or no header,
        // gives Russian.
        L = (req.Headers["UserLanguage"] ?? "").StartsWith("u") ? 1 : 0;
        var body = new StreamReader(req.InputStream).ReadToEnd();
        // The prefix matches in any case, and the rest is lower-cased with trailing slashes cut:
        // "/api/mobileapp/v2/GetRest/" becomes "getrest".
        res = path.StartsWith(Pre, StringComparison.OrdinalIgnoreCase) ? Answer(path[Pre.Length..].TrimEnd('/').ToLowerInvariant(), body) : null;
        if (res == null)
            (status, res) = (404, new JObject { ["error"] = "unknown path" });
        else if (res is JArray a)
            res = new JObject { ["result"] = a.FirstOrDefault()?["error_message"] != null ? 1 : 0, ["response"] = a };
    }
    catch (Exception e)
    {
        (status, res) = (500, new JObject { ["error"] = e.Message });
    }
    Console.Error.WriteLine($"{req.HttpMethod} {req.RawUrl} -> {status}");
    var bytes = Encoding.UTF8.GetBytes(res.ToString(Formatting.None));
    ctx.Response.StatusCode = status;
    ctx.Response.ContentType = "application/json; charset=utf-8";
    ctx.Response.OutputStream.Write(bytes);
    ctx.Response.Close();
}

// The response array of the envelope, or a bare object (reserve/), or null for an unknown path.
JToken Answer(string ep, string body)
{
    switch (ep)
    {
        case "gettypeahead":
        case "ios/gettypeahead":
        {
            var qq = Fold(Q("q") ?? "");
            // Rank 0 for a name starting with the query, 1 for one containing it, taking the
            // better of the two language names; stable ordering keeps data order within a rank, so
            // an empty query gives the first 10 medicines.
            var ms = meds.Values.Select(m => (m, k: m["n"].Min(n => Fold((string)n).StartsWith(qq) ? 0 : Fold((string)n).Contains(qq) ? 1 : 2)))
                .Where(x => x.k < 2).OrderBy(x => x.k).Take(10).Select(x => x.m).ToList();
            return One(new JObject { ["request_id"] = Q("request_id") ?? "",
                ["medicine_items"] = new JArray(ms.Select(m => new JObject { ["id"] = m["id"], ["n"] = N(m["n"]), ["n2"] = m["n"][1 - L] })),
                ["dosage_items"] = new JArray(ms.SelectMany(m => m["d"]).Select(d => new JObject { ["mid"] = d["mid"], ["mn"] = N(Med(d)["n"]),
                    ["did"] = d["id"], ["dn"] = N(d["n"]), ["dn2"] = d["n"][1 - L], ["pid"] = d["pid"], ["pn"] = Prod(d) })) });
        }
        case "gethint":
        {
            var qq = Fold(Q("q") ?? "");
            // The query and its keyboard re-reading are each scored against the whole name and
            // against the name cut to the query's length, so a typo in a prefix still scores low.
            var best = meds.Values.Select(m => N(m["n"])).SelectMany(n => new[] { qq, Lay(qq) }
                .Select(x => (n, d: Math.Min(Lev(x, Fold(n)), Lev(x, Fold(n)[..Math.Min(n.Length, x.Length)]))))).MinBy(b => b.d);
            // A hint needs a distance of at most a third of the query's length (6 letters allow 2)
            // and must not equal the name itself.
            return One(new JObject { ["request_id"] = Q("request_id") ?? "",
                ["medicine_items"] = qq != "" && best.d * 3 <= qq.Length && Fold(best.n) != qq ? new JObject { ["n"] = best.n } : new JObject() });
        }
        case "getlisttown":
            return One(new JObject { ["town_items"] = new JArray(towns.OrderBy(t => N(AreaOf(t)["n"])).ThenBy(t => N(t["n"])).Select(TownItem)) });
        case "gettypeaheadtown":
        {
            var qq = Fold(Q("q") ?? "");
            return One(new JObject { ["request_id"] = Q("request_id") ?? "",
                ["town_items"] = new JArray(towns.Where(t => t["n"].Any(n => Fold((string)n).StartsWith(qq))).Select(TownItem)) });
        }
        case "gettypeaheadaddress":
        {
            var qq = Fold(Q("q") ?? "");
            return One(new JObject { ["request_id"] = Q("request_id") ?? "", ["address_items"] = new JArray(addrs.Where(a => a["a"].Any(n => Fold((string)n).Contains(qq)))
                .Take(10).Select(a => new JObject { ["n"] = N(a["a"]), ["t"] = N(Town((string)a["t"])["n"]), ["x"] = a["x"] })) });
        }
        case "getregion":
        {
            double la = Num(Q("lat")), lo = Num(Q("lon"));
            var t = TownAt(la, lo);
            // The smallest town box holding the point wins, then the smallest area box; failing
            // both, the town whose box centre is nearest.
            var a = t != null ? AreaOf(t) : AreaAt(la, lo);
            if (a == null)
                a = AreaOf(t = towns.MinBy(x => Dist(la, lo, (B(x, 0) + B(x, 2)) / 2, (B(x, 1) + B(x, 3)) / 2)));
            var b = t ?? a;
            var ad = addrs.MinBy(x => PDist(x, la, lo));
            // An id of "0" means no town box holds the point; an address is named only within 0.3
            // km.
            return One(new JObject { ["id"] = t?["id"] ?? "0", ["a"] = N(a["n"]), ["t"] = N(b["n"]), ["a_id"] = a["id"], ["x"] = Pt(B(b, 2), B(b, 3)),
                ["y"] = Pt(B(b, 0), B(b, 1)), ["addr"] = PDist(ad, la, lo) <= 0.3 ? N(ad["a"]) : "" });
        }
        case "getpharmacy":
            return new JArray(ph.Values);
        case "getpharmacybyarea":
            return new JArray(ph.Values.Where(p => (string)p["a_id"] == Q("area_id")));
        case "getrest":
        case "getrestbyarea":
        {
            var qq = Fold(Q("q") ?? "");
            // dosage_id wins over medicine_id, which wins over a free-text match on either goods
            // name or the medicine's "i".
            var codes = (Q("dosage_id") is string di ? dos.Where(d => (string)d["id"] == di) : Q("medicine_id") is string mi ? dos.Where(d => (string)d["mid"] == mi)
                : dos.Where(d => new[] { GN(d, 0), GN(d, 1), (string)Med(d)["i"] }.Any(s => Fold(s).Contains(qq)))).Select(d => (int)d["c"]).ToHashSet();
            double la = 0, lo = 0;
            var area = Q("area_id");
            // With no area_id the area comes from the coordinates, and la and lo keep them for the
            // distance sort; a null area means every pharmacy.
            if (area == null)
                area = (string)(TownAt(la = Num(Q("lat")), lo = Num(Q("lon")))?["a"] ?? AreaAt(la, lo)?["id"]); // none: all pharmacies
            var groups = rests.Where(r => codes.Contains((int)r[1]) && (area == null || (string)ph[(int)r[0]]["a_id"] == area)).GroupBy(r => (int)r[0]);
            // Pharmacies sort by their lowest price when an area was asked for, otherwise by
            // distance from the given point.
            var list = (Q("area_id") != null ? groups.OrderBy(g => g.Min(Low)) : groups.OrderBy(g => PDist(ph[g.Key], la, lo))).ToList();
            var o = new JObject {
                ["pharmacy_goods"] = new JArray(list.SelectMany(g => g).Select(r => (int)r[1]).Distinct().Select(c => dos.First(d => (int)d["c"] == c))
                    .Select(d => new JObject { ["c"] = d["c"], ["id"] = d["id"], ["n"] = GN(d, L), ["p"] = Prod(d) })),
                ["rests"] = new JArray(list.Select(g => new JObject { ["s"] = g.Key, ["z"] = raw[g.Key]["z"],
                    ["rest"] = new JArray(g.Select(r => new JObject { ["c"] = r[1], ["p"] = Pr((double)r[2]), ["pr"] = Pr((double)r[3]), ["qr"] = r[4] })) })) };
            // The envelope turns this message into result 1.
            if (list.Count == 0)
                o["error_message"] = N(D["messages"]["rests"]);
            return One(o);
        }
        case "getdosage":
            return new JArray(dos.Where(d => (string)d["mid"] == Q("medicine_id")).Select(d => new JObject { ["id"] = d["id"], ["t"] = N(d["n"]),
                ["pid"] = d["pid"], ["pt"] = Prod(d), ["ig"] = d["ig"], ["ag"] = d["ag"] }));
        case "getinstruction":
        {
            var d = Pick().FirstOrDefault();
            if (d == null)
                return Err("instruction");
            var m = Med(d);
            return One(new JObject { ["t"] = N(m["n"]), ["p"] = Prod(d), ["i"] = m["i"], ["ac"] = m["ac"], ["at"] = N(m["at"]), ["g"] = N(m["g"]),
                ["html"] = N(D["instructions"][(string)d["ig"]]), ["cg"] = N(m["n"]), ["na"] = N(d["n"]) });
        }
        case "getanalogs":
        {
            var mine = Pick();
            var mids = mine.Select(d => (string)d["mid"]).ToHashSet();
            var gs = mine.Select(d => (string)d["ag"]).Distinct().Select(g => new JObject { ["title"] = D["analogues"][g] is JToken t ? N(t) : g,
                ["goods"] = new JArray(dos.Where(o => (string)o["ag"] == g && !mids.Contains((string)o["mid"])).Select(o => new JObject { ["id"] = o["id"],
                    ["mid"] = o["mid"], ["mn"] = N(Med(o)["n"]), ["n"] = GN(o, L), ["p"] = Prod(o),
                    ["pr"] = Pr(rests.Where(r => (int)r[1] == (int)o["c"]).Select(Low).DefaultIfEmpty(-1).Min()) })) })
                .Where(g => g["goods"].Any()).ToList();
            return gs.Count == 0 ? Err("analogues") : One(new JObject { ["groups"] = new JArray(gs) });
        }
        case "authorize":
        {
            JToken u;
            if (Q("network") is string net)
            {
                // The token names the account: an e-mail finds that user, anything else a user of that network id or a new one.
                var tok = Q("token");
                var nid = Q("networkUserId") ?? tok;
                // A user matches on the network's id or on an e-mail equal to the token.
                u = users.FirstOrDefault(x => (string)x[net] == nid || (string)x["email"] == tok);
                if (u == null)
                    users.Add(u = NewUser(tok.Contains('@') ? tok : "", tok.Contains('@') ? "" : tok));
                // Storing the network id links later logins from that network to this user.
                u[net] = nid;
            }
            else
            {
                u = User(Q("email"));
                if (Q("registration") == "1")
                {
                    if (u != null)
                        return Err("exists");
                    users.Add(u = NewUser(Q("email"), ""));
                    u["password"] = Q("password");
                }
                else if (u == null || (string)u["password"] != Q("password"))
                    return Err("login");
            }
            if (Q("phone") != null)
                u["phone"] = Q("phone");
            return One(Profile(u));
        }
        case "edituserdata":
        {
            var u = users.FirstOrDefault(x => (string)x["id"] == uid);
            if (u == null)
                return Err("user");
            if (Q("passnew") != null)
            {
                if ((string)u["password"] != Q("passold"))
                    return Err("pass");
                u["password"] = Q("passnew");
            }
            if (Q("name") != null)
                u["name"] = Q("name");
            if (Q("phone") != null)
                u["phone"] = Q("phone");
            return One(Profile(u));
        }
        case "remindpass":
            return User(Q("email")) != null ? One(new JObject { ["email"] = Q("email") }) : Err("email");
        case "favoritepharmacy":
        {
            var l = U(uid, "fp");
            if (Q("sn") is string sn)
            {
                foreach (var o in l.Where(o => (string)o["sn"] == sn).ToList())
                    o.Remove();
                // Removing first means a repeat moves the pharmacy to the end with its new
                // comment; int.Parse fails on a non-numeric sn.
                if (Q("remove") == null && ph.ContainsKey(int.Parse(sn)))
                    l.Add(new JObject { ["sn"] = int.Parse(sn), ["comment"] = Q("comment") ?? "" });
            }
            // The first item lists the serials; the pharmacy records follow in the same order.
            var r = new JArray(new JObject { ["sn"] = new JArray(l.Select(o => o["sn"])) });
            foreach (var o in l)
                r.Add(ph[(int)o["sn"]]);
            return r;
        }
        case "searchgoodshistory":
            return MedList(U(uid, "h"), Q("query"), Q("remove") != null, true);
        case "favoritegood":
            return MedList(U(uid, "fg"), Q("url"), Q("remove") != null, false);
        case "reservehistory":
        {
            var l = U(uid, "r");
            if (Q("reserveid") is string id)
            {
                var o = l.FirstOrDefault(x => (string)x["Id"] == id);
                if (o == null)
                    return Err("reserve");
                o.Remove();
                return One(new JObject { ["reserveid"] = id, ["removed"] = 1 });
            }
            // Finished means UserStatus 6 or higher, or cancelled.
            bool Done(JToken x) => (int)x["UserStatus"] >= 6 || (bool)x["Cancel"];
            // Dates sort as text, which follows time order for the yyyy-MM-dd HH:mm:ss form
            // written by reserve/.
            var all = l.OrderByDescending(x => (string)x["ReserveDate"]).ToList();
            var map = new JObject(((JObject)D["statuses"]).Properties().Select(p => new JProperty(p.Name, N(p.Value))));
            // check gives only open reserves, actual gives open ones plus at most 4 finished, and
            // otherwise all.
            return new JArray((Q("check") != null ? all.Where(x => !Done(x)) : Q("type") == "actual" ? all.Where(x => !Done(x)).Concat(all.Where(Done).Take(4)) : all)
                .Select(x => new JObject(((JObject)x).Properties()) { ["StatusMap"] = map }));
        }
        case "getservertime":
            return One(new JObject { ["sdt"] = DateTime.Now.ToString("dd.MM.yyyyHH:mm", inv) });
        case "getabtest":
            return One(new JObject { ["value"] = D["abtest"] });
        case "getinfo":
            return One(new JObject { ["pharmacies"] = ph.Count, ["medicines"] = meds.Count });
        case "reserve":
        {
            // Body and reply: Reserve.AppReserveDocument. Status and RowStatus use the values of Reserve's constants.
            var doc = JObject.Load(new JsonTextReader(new StringReader(body)) { DateParseHandling = DateParseHandling.None });
            var sn = int.Parse((string)doc["BranchSerialNumber"]);
            var hits = new List<(JToken, int)>();
            foreach (var r in doc["Rows"])
            {
                var st = rests.FirstOrDefault(x => (int)x[0] == sn && (int)x[1] == (int)r["GoodsCode"]);
                // A good this pharmacy does not stock gets reserve price -1 and quantity 0, so any
                // positive Qty fails on quantity.
                double pr = st == null ? -1 : (double)st[3], price = (double)r["Price"];
                int qr = pr < 0 ? 0 : (int)st[4], qty = (int)r["Qty"];
                // Price fails only when a reserve price exists and differs by half a kopeck or
                // more: 12.50 against 12.49 fails.
                bool fq = qty > qr, fp = pr >= 0 && Math.Abs(price - pr) >= 0.005;
                // RowStatus_Fail_QuantityAndPrice, RowStatus_Fail_Quantity, RowStatus_Fail_Price; a good row gets ReserveStatus_Success
                r["RowStatus"] = fq && fp ? "-3" : fq ? "-1" : fp ? "-2" : "0.00";
                r["QtyShip"] = Math.Min(qty, qr);
                r["PriceShip"] = pr < 0 ? price : pr;
                // A null stands for a failed row; the stock row is kept so it can be reduced once
                // the whole reserve succeeds.
                hits.Add((fq || fp ? null : st, qty));
            }
            // A reserve with no rows counts as a success.
            var ok = hits.All(h => h.Item1 != null);
            doc["Status"] = ok ? "0.00" : "-1"; // ReserveStatus_Success, ReserveStatus_Fail
            if (ok)
            {
                // Stock falls only when every row passed, so a failed reserve leaves stock
                // unchanged.
                foreach (var (st, qty) in hits)
                    st[4] = (int)st[4] - qty;
                if ((string)doc["ID"] == Guid.Empty.ToString())
                    doc["ID"] = Guid.NewGuid().ToString();
                // Code 100001 shows to the user as "100-001".
                doc["Code"] = ++code;
                // The UserId header picks the owner; without it the document's ID_User does.
                Keep(uid ?? (string)doc["ID_User"], new JObject { ["Id"] = doc["ID"], ["Code"] = code, ["CodeForUser"] = code.ToString("000-000"),
                    ["CustomerName"] = S(doc, "Customer"), ["CustomerPhone"] = S(doc, "CustomerPhone"), ["CustomerEmail"] = S(doc, "CustomerEmail"),
                    ["Comment"] = S(doc, "Comment"), ["UserStatus"] = 1, ["Cancel"] = false, ["CancelReason"] = "",
                    ["ReserveDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", inv),
                    ["Details"] = new JArray(doc["Rows"].Select(r => new JObject { ["InnerCode"] = r["GoodsCode"], ["Name"] = S(r, "Goods_Name"),
                        ["Producer"] = S(r, "Goods_Producer"), ["Price"] = Pr((double)r["Price"]), ["Qty"] = r["Qty"], ["NeedOrder"] = false })) }, sn);
            }
            return doc;
        }
    }
    return null;
}

string Q(string k) => q.GetValueOrDefault(k);
string S(JToken o, string k) => (string)o[k] ?? "";
string N(JToken pair) => (string)pair[L];
double Num(string s) => double.Parse(s.Replace(',', '.'), inv);
// Prices go out with two decimals and a comma: 12.5 becomes "12,50"; any negative becomes "-1".
string Pr(double v) => v < 0 ? "-1" : v.ToString("0.00", inv).Replace('.', ',');
// Lets е and ё match each other in every search.
string Fold(string s) => s.ToLowerInvariant().Replace('ё', 'е');
JArray One(JObject o) => new JArray(o);
JArray Err(string k) => One(new JObject { ["error_message"] = N(D["messages"][k]) });
// Lists are keyed "user|kind" and created on first use; a null user gives "|kind", one list shared
// by every request without a user.
JArray U(string user, string k) => store.TryGetValue(user + "|" + k, out var l) ? l : store[user + "|" + k] = new JArray();
JToken Town(string id) => towns.First(t => (string)t["id"] == id);
JToken AreaOf(JToken t) => areas.First(a => (string)a["id"] == (string)t["a"]);
double B(JToken o, int i) => (double)o["b"][i]; // bounds: [sw lat, sw lon, ne lat, ne lon]
bool In(JToken o, double la, double lo) => la >= B(o, 0) && la <= B(o, 2) && lo >= B(o, 1) && lo <= B(o, 3);
JToken TownAt(double la, double lo) => towns.Where(t => In(t, la, lo)).MinBy(t => (B(t, 2) - B(t, 0)) * (B(t, 3) - B(t, 1)));
JToken AreaAt(double la, double lo) => areas.Where(a => In(a, la, lo)).MinBy(a => (B(a, 2) - B(a, 0)) * (B(a, 3) - B(a, 1)));
JObject Pt(double la, double lo) => new JObject { ["t"] = la.ToString(inv), ["n"] = lo.ToString(inv) };
double Dist(double la, double lo, double la2, double lo2) => 111.2 * Math.Sqrt(Math.Pow(la2 - la, 2) + Math.Pow((lo2 - lo) * Math.Cos(la * Math.PI / 180), 2)); // km
double PDist(JToken p, double la, double lo) => Dist(la, lo, Num((string)p["x"]["t"]), Num((string)p["x"]["n"]));
JObject TownItem(JToken t) => new JObject { ["id"] = t["id"], ["n"] = N(t["n"]), ["a"] = N(AreaOf(t)["n"]), ["a_id"] = t["a"],
    ["x"] = Pt(B(t, 0), B(t, 1)), ["y"] = Pt(B(t, 2), B(t, 3)) };
JToken Med(JToken d) => meds[(string)d["mid"]];
string GN(JToken d, int l) => (string)Med(d)["n"][l] + " " + (string)d["n"][l];
string Prod(JToken d) => N(D["producers"][(string)d["pid"]]);
// The reserve price counts only when set and at least one unit can be reserved; then the lower of
// the two prices wins.
double Low(JToken r) => (double)r[3] >= 0 && (int)r[4] >= 1 ? Math.Min((double)r[2], (double)r[3]) : (double)r[2];
List<JToken> Pick() => dos.Where(d => Q("dosage_id") is string di ? (string)d["id"] == di : (string)d["mid"] == Q("medicine_id")).ToList();
JToken User(string email) => users.FirstOrDefault(x => string.Equals((string)x["email"], email, StringComparison.OrdinalIgnoreCase));
JObject NewUser(string email, string name) => new JObject { ["id"] = Guid.NewGuid().ToString(), ["email"] = email, ["name"] = name, ["phone"] = "" };
JObject Profile(JToken u) => new JObject(new[] { "id", "email", "name", "sex", "photo", "photobig", "birthdate", "phone" }.Select(k => new JProperty(k, u[k] ?? "")));
void Keep(string user, JObject r, int sn)
{
    // The reserve record gets the pharmacy's fields merged in.
    r.Merge(ph[sn]);
    U(user, "r").Add(r);
}

// Search history and favourite goods: medicine ids (history also free text), newest first.
JArray MedList(JArray l, string v, bool remove, bool text)
{
    if (v != null)
    {
        // An entry matches on medicine id or, for free text, on its text, so a repeat moves to the
        // top instead of doubling.
        foreach (var o in l.Where(o => (string)o["id"] == v || (string)o["id"] == "" && (string)o["n_ru"] == v).ToList())
            o.Remove();
        // Unknown medicine ids are kept only in the history, as text.
        if (!remove && (meds.ContainsKey(v) || text))
            l.Insert(0, meds.TryGetValue(v, out var m) ? new JObject { ["id"] = m["id"], ["n_ru"] = m["n"][0], ["n_uk"] = m["n"][1] }
                : new JObject { ["id"] = "", ["n_ru"] = v, ["n_uk"] = v });
    }
    else if (remove)
        l.Clear();
    // After a change that empties the list, one empty object goes out instead of an empty array.
    return l.Count == 0 && (v != null || remove) ? One(new JObject()) : new JArray(l);
}

int Lev(string a, string b)
{
    // Levenshtein distance kept in one row: d[j] holds the distance between a[..i] and b[..j].
    var d = Enumerable.Range(0, b.Length + 1).ToArray();
    for (var i = 1; i <= a.Length; i++)
    {
        var prev = d[0];
        d[0] = i;
        for (var j = 1; j <= b.Length; j++)
            (prev, d[j]) = (d[j], Math.Min(Math.Min(d[j], d[j - 1]) + 1, prev + (a[i - 1] == b[j - 1] ? 0 : 1)));
    }
    return d[b.Length];
}

// The query typed on the Latin keyboard layout, re-read on the Cyrillic one.
string Lay(string s) => new(s.Select(c => "qwertyuiop[]asdfghjkl;'zxcvbnm,.".IndexOf(c) is var i and >= 0 ? "йцукенгшщзхъфывапролджэячсмитьбю"[i] : c).ToArray());
