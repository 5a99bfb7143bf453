/*
 * Fetches special_offers.json from the asset server and raises SpecialOffersDownloaded with the
 * parsed SpecialOfferModel array. StartDownloading runs the download as a coroutine on
 * CoroutineRunner.ImmortalInstance, and the coroutine yields each frame until the request is done.
 * StopDownloading only sets a flag, which the coroutine checks after each wait before aborting the
 * request. Network or HTTP errors and unparsable JSON are logged and raise no event. The JSON is
 * an array of offers, each with name, popupName, a productNames array of product and
 * fullPriceProduct pairs, start and end dates given as year, month and day, durationSeconds and
 * requiredLevel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.modules.utils.Json;
using Assets.Modules.utils;
using UnityEngine;
using UnityEngine.Networking;

namespace Sales
{
    public class SpecialOfferDownloader
    {
        public const string CONFIG_FILE_NAME = "special_offers.json";
        public const string NAME_KEY = "name";
        public const string POPUP_NAME_KEY = "popupName";
        public const string PRODUCTS_NAMES_KEY = "productNames";
        public const string START_DATE_TIME_KEY = "startDateTime";
        public const string END_DATE_TIME_KEY = "endDateTime";
        public const string DURATION_SECONDS_KEY = "durationSeconds";
        public const string REQUIRED_LEVEL_KEY = "requiredLevel";
        public const string PRODUCT_NAME_KEY = "product";
        public const string FULLPRICE_PRODUCT_NAME_KEY = "fullPriceProduct";
        public const string YEAR_KEY = "year";
        public const string MONTH_KEY = "month";
        public const string DAY_KEY = "day";

        /// <summary>
        /// Shared with the running coroutine and reset by StartDownloading.
        /// </summary>
        private bool isAbortRequested;

        public event Action<SpecialOfferDownloader, IEnumerable<SpecialOfferModel>> SpecialOffersDownloaded;

        public void StartDownloading()
        {
            isAbortRequested = false;
            CoroutineRunner.ImmortalInstance.StartCoroutine(DownloadCoroutine());
        }
        
        public void StopDownloading()
        {
            isAbortRequested = true;
        }

        private IEnumerator DownloadCoroutine()
        {
            string url = CustomBuildSettings.Instance.assetServerUrl + "/" + CONFIG_FILE_NAME;
            using (var request = UnityWebRequest.Get(url))
            {
                // These flags make disposing the request at the end of the using block dispose its
                // handlers as well.
                request.disposeCertificateHandlerOnDispose = true;
                request.disposeDownloadHandlerOnDispose = true;
                request.disposeUploadHandlerOnDispose = true;
                request.SendWebRequest();
                while (!request.isDone)
                {
                    yield return null;
                    // Abort is checked once per frame while waiting. On abort the coroutine ends
                    // without logging or raising the event.
                    if (isAbortRequested)
                    {
                        request.Abort();
                        yield break;
                    }
                }

                // Either a transport error or an HTTP status of 400 or above, such as 404, counts
                // as failure.
                if (!string.IsNullOrEmpty(request.error) || request.responseCode >= 400)
                {
                    DebugConsole.Log("Failed to download specialOffers json: " + request.error, LogType.Error, false);
                    yield break;
                }

                OnAnswerReceived(request.downloadHandler.text);
            }
        }

        private void OnAnswerReceived(string answer)
        {
            var models = ParseAnswer(answer);
            
            if(models == null)
                return;

            // The null-conditional call tolerates having no subscribers.
            SpecialOffersDownloaded?.Invoke(this, models);
        }

        private IEnumerable<SpecialOfferModel> ParseAnswer(string answer)
        {
            JSONNode node = JSONNode.Parse(answer);
            if (node == null)
            {
                DebugConsole.Log("Failed to parse specialOffers json", LogType.Error, false);
                return null;
            }

            // The root is read as an array, and one model is built per element, in order.
            var arr = node.AsArray;
            var specialOffersArray = new SpecialOfferModel[arr.Count];
            for (int i = 0; i < arr.Count; i++)
            {
                var offerNode = arr[i];
                
                string name = offerNode[NAME_KEY];
                string popupName = offerNode[POPUP_NAME_KEY];

                Tuple<string, string>[] productsNames = ParseProductsNames(offerNode[PRODUCTS_NAMES_KEY]);
                
                DateTime startTime = ParseDateTime(offerNode[START_DATE_TIME_KEY]);
                DateTime endTime = ParseDateTime(offerNode[END_DATE_TIME_KEY]);

                int durationSeconds = offerNode[DURATION_SECONDS_KEY].AsInt;
                int requiredLevel = offerNode[REQUIRED_LEVEL_KEY].AsInt;

                specialOffersArray[i] = new SpecialOfferModel(name, popupName, productsNames, startTime, endTime, durationSeconds, requiredLevel);
            }

            return specialOffersArray;
        }

        private Tuple<string, string>[] ParseProductsNames(JSONNode productsNamesJson)
        {
            var arr = productsNamesJson.AsArray;
            var productsNamesArray = new Tuple<string, string>[arr.Count];
            for (int i = 0; i < arr.Count; i++)
            {
                var jsonNode = arr[i];
                // Item1 holds the product name and Item2 the full-price product name.
                productsNamesArray[i] = new Tuple<string, string>((string) jsonNode[PRODUCT_NAME_KEY], (string) jsonNode[FULLPRICE_PRODUCT_NAME_KEY]);
            }

            return productsNamesArray;
        }

        private DateTime ParseDateTime(JSONNode dateTimeJson)
        {
            int year = dateTimeJson[YEAR_KEY].AsInt;
            int month = dateTimeJson[MONTH_KEY].AsInt;
            int day = dateTimeJson[DAY_KEY].AsInt;

            // Produces midnight of the given day, because only year, month and day are read.
            return new DateTime(year, month, day);
        }
    }
}
