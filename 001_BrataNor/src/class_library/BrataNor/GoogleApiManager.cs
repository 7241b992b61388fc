using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Android.Gms.Maps.Model;
using BrataNor.Models;
using Newtonsoft.Json;

namespace BrataNor
{
    /// <summary>
    /// Singleton class that retrieves directions from Google
    /// </summary>
    public sealed class GoogleApiManager
    {
        private static volatile GoogleApiManager _Instance;
        private static readonly object _Locker = new object();

        /// <summary>
        /// Driving mode for Google Directions API requests
        /// </summary>
        public const string MODE_DRIVING = "driving";

        /// <summary>
        /// Walking mode for Google Directions API requests
        /// </summary>
        public const string MODE_WALKING = "walking";

        /// <summary>
        /// Unit of measurement - Kms
        /// </summary>
        public const string UNIT_KMS = "metric";

        /// <summary>
        /// Unit of measurement - Miles
        /// </summary>
        public const string UNIT_MILES = "imperial";

        /// <summary>
        /// Line colour to be drawn on the map between points
        /// </summary>
        public const int LINE_COLOUR = 2133433840;

        /// <summary>
        /// Private constructor
        /// </summary>
        private GoogleApiManager()
        {
        }

        /// <summary>
        /// IsInitialised is set to true when the Instance is created.
        /// This is used to check that someone hasn't done a new GoogleApiManager creating a second instance
        /// </summary>
        private bool IsInitialised { get; set; }

        /// <summary>
        /// Required to get access to the Instance of the GoogleApi Manager
        /// </summary>
        public static GoogleApiManager Instance
        {
            get
            {
                // The unlocked check skips the lock once the instance exists. The second check
                // inside the lock stops two threads that both saw null from each creating an
                // instance.
                if (_Instance != null) return _Instance;

                lock (_Locker)
                {
                    if (_Instance != null) 
                        return _Instance;

                    _Instance = new GoogleApiManager
                    {
                        IsInitialised = true
                    };
                }

                return _Instance;
            }
        }
        
        private HttpWebRequest GetWebRequest(string Url, params object[] Params)
        {
            var request = (HttpWebRequest)WebRequest.Create(string.Format(Url, Params));
            request.Method = "GET";

            return request;
        }

        /// <summary>
        /// Get directions from Google.
        /// </summary>
        /// <returns>
        /// DirectionsResponse object with all the information requested
        /// </returns>
        public DirectionsResponse GetDirections(DirectionsRequest Request)
        {
            // Only the Instance getter sets this flag.
            if (!IsInitialised) throw new Exception("GoogleApiManager is not initialised");

            // The environment variable replaces only the host part, and its trailing slash is
            // trimmed so the path does not get a double slash. When it is unset the public Google
            // host is used.
            var url =
                (Environment.GetEnvironmentVariable("PELLATRA_DIRECTIONS_URL")?.TrimEnd('/') ?? "https://maps.googleapis.com") + "/maps/api/directions/json?origin={0}&destination={1}&sensor=false&units={2}&client=gme-YOUR_CLIENT_ID";

            try
            {
                // Invariant culture keeps '.' as the decimal separator, so a comma in a local
                // format cannot split the lat,lng pair.
                var originLatLng = $"{Request.LatLngFrom.Latitude.ToString(CultureInfo.InvariantCulture)},{Request.LatLngFrom.Longitude.ToString(CultureInfo.InvariantCulture)}";
                var destinationLatLng = $"{Request.LatLngTo.Latitude.ToString(CultureInfo.InvariantCulture)},{Request.LatLngTo.Longitude.ToString(CultureInfo.InvariantCulture)}";

                // Every value other than Km is sent as imperial.
                var unitOfMeasure = Request.UnitOfMeasure == UnitOfMeasureEnum.Km ? UNIT_KMS : UNIT_MILES;

                url = string.Format(url, originLatLng, destinationLatLng, unitOfMeasure);

                // The signing key is a secret key generated in Google api config panel
                var signingKey = "YOUR_SIGNING_KEY";

                var signedUrl = GetDirectionUrlWithSignature(url, signingKey);
        
                var webRequest =
                    GetWebRequest(signedUrl);

                using(var webResponse = webRequest.GetResponse())
                {
                    var responseStream = webResponse.GetResponseStream();
                    if (responseStream == null) throw new Exception("Null ResponseStream returned");
                    using (var readStream = new StreamReader(responseStream))
                    {
                        // Read the response streated from Google and deseralize the object using
                        // Json into our DirectionResult object that will be returned to the client
                        var responseString = readStream.ReadToEnd();
                        var readResult = JsonConvert.DeserializeObject<DirectionsResult>(responseString);

                        // Lower-casing lets any casing of Google's status match these cases.
                        switch (readResult.status.ToLower())
                        {
                            case "ok":
                                // When the result is OK it is possible for Google to not find a route
                                // between the points and in that case it is OK but there is no route object
                                // or route.LEG object.
                                if (readResult.routes.Count == 1 && readResult.routes[0].legs.Count == 1)
                                {
                                    return CreateDirectionsResponse(Request.UnitOfMeasure, readResult);
                                }

                                // This is reached when the status is OK but there are not exactly
                                // one route and one leg, including zero routes. The catch below
                                // turns it into an Error response.
                                throw new Exception("Too many results returned");
                            case "not_found":
                            // Both statuses are reported to callers as NotFound.
                            case "zero_results":
                                return new DirectionsResponse(GoogleResultEnum.NotFound);
                            case "over_query_limit":
                                return new DirectionsResponse(GoogleResultEnum.OverLimit);
                            case "request_denied":
                                return new DirectionsResponse(GoogleResultEnum.RequestDenied);
                            default:
                                throw new Exception("Google returned status [" + readResult.status + "]");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, from network errors to parse errors and the throws above, comes
                // back as an Error response with its message instead of propagating. Callers must
                // check Result.
                return new DirectionsResponse(GoogleResultEnum.Error, ex.Message);
            }
        }

        private string GetDirectionUrlWithSignature(string url, string keyString)
        {
            var encoding = new ASCIIEncoding();

            // converting key to bytes will throw an exception, need to replace '-' and '_' characters first.
            byte[] privateKeyBytes = Convert.FromBase64String(keyString.Replace("-","+").Replace("_","/"));

            Uri uri = new Uri(url);
            // Only the path and query are signed, never the scheme or host. The signature is
            // appended last so the signed text stays unchanged in the final URL.
            byte[] encodedBytes = encoding.GetBytes(uri.LocalPath + uri.Query);

            //use the Secret Key to Encrypt the url with the Crytography Namespace
            var cryptoTransformSHA1 = new HMACSHA1(privateKeyBytes);

            // Read the url to the HMACSHA1 by calling .ComputeHash. This are returned as a byte array. 
            string hash = Convert.ToBase64String(cryptoTransformSHA1.ComputeHash(encodedBytes)).Replace("+", "-").Replace("/", "_");

            // Concatenate the string.
            return uri.Scheme + "://" + uri.Authority + uri.LocalPath + uri.Query + "&signature=" + hash;
        }

        /// <summary>
        /// Given the Directions Response from the web, this returns a list of just the points that we
        /// want to draw on the map. It parses through the response to get start points, string polyline
        /// points and then the end points of each leg on the journey, gives us a much more detailed list
        /// that allows us to match the path more accurately.
        /// </summary>
        /// <returns></returns>
        public List<LatLng> GetDirectionPointList(DirectionsResponse Response)
        {
            if (!IsInitialised) 
                throw new Exception("GoogleApiManager is not initialised");

            var pointList = new List<LatLng>();

            try
            {
                // Only the first leg of the first route is walked. Any exception, such as missing
                // steps or a bad polyline, makes the method return null rather than a partial
                // list.
                foreach (var newStep in Response.ResultDirections.routes[0].legs[0].steps)
                {
                    var start = new LatLng(newStep.start_location.lat, newStep.start_location.lng);
                    pointList.Add(start);

                    var decodedPoints = DecodePoly(newStep.polyline.points);

                    pointList.AddRange(decodedPoints);

                    var end = new LatLng(newStep.end_location.lat, newStep.end_location.lng);
                    pointList.Add(end);
                }
            }
            catch (Exception)
            {
                pointList = null;
            }

            return pointList;
        }

        /// <summary>
        /// Creates the directions response object based on Google Result Object
        /// It adjusts the distance and duration from miles to Km where required
        /// </summary>
        /// <returns></returns>
        private DirectionsResponse CreateDirectionsResponse(UnitOfMeasureEnum UnitOfMeasure, DirectionsResult Result)
        {
            // Google gives duration in seconds and distance in metres. For example, 5400 s becomes
            // 90 minutes, and 16093.44 m becomes 10 miles or 16.09 km.
            var duration = double.Parse(Result.routes[0].legs[0].duration.value) / 60;
            var distance = double.Parse(Result.routes[0].legs[0].distance.value) / (UnitOfMeasure == UnitOfMeasureEnum.Km ? 1000 : 1609.344);

            // round to 2dp
            distance = Math.Round(distance, 2);
            // Rounding comes after conversion, so 16093 m in miles (9.9996) is reported as 10.
            duration = Math.Round(duration, 2);

            var response = new DirectionsResponse
            {
                Result = GoogleResultEnum.OK,
                Distance = distance,
                TravelTime = duration,
                UnitOfMeasure = UnitOfMeasure,
                ResultDirections = Result
            };

            return response;
        }

        /// <summary>
        /// Google returns it's results in string format.
        /// This takes the string and returns a list of Lat/Lng points to draw on the map.
        /// It is important to note that this does not give the start and end points for the beginning and end legs of the journey, those
        /// are pull later from JSON parsing.
        /// </summary>
        private List<LatLng> DecodePoly(string Encoded)
        {
            var poly = new List<LatLng>();
            int index = 0, len = Encoded.Length;
            int lat = 0, lng = 0;

            // Each pass reads one latitude and then one longitude. If the last chunk still has the
            // continuation bit set, the read runs past the end and throws.
            while (index < len)
            {
                int b, shift = 0, result = 0;
                do
                {
                    // Each character carries 5 bits of a value, offset by 63 to keep it printable.
                    // A chunk of 0x20 or more means another chunk follows, and chunks arrive least
                    // significant first.
                    b = Encoded[index++] - 63;
                    result |= (b & 0x1f) << shift;
                    shift += 5;
                } while (b >= 0x20);
                // The low bit holds the sign, so a result of 3 gives ~1 = -2 and a result of 4
                // gives 2. Values are deltas from the previous point, so lat and lng accumulate
                // across the whole loop.
                int dlat = ((result & 1) != 0 ? ~(result >> 1) : (result >> 1));
                lat += dlat;

                shift = 0;
                result = 0;
                do
                {
                    b = Encoded[index++] - 63;
                    result |= (b & 0x1f) << shift;
                    shift += 5;
                } while (b >= 0x20);
                int dlng = ((result & 1) != 0 ? ~(result >> 1) : (result >> 1));
                lng += dlng;

                // Coordinates are encoded as integers scaled by 1E5, so an accumulated 3852000
                // becomes 38.52.
                LatLng p = new LatLng(lat / 1E5, lng / 1E5);
                poly.Add(p);
            }

            return poly;
        }
    }
}
