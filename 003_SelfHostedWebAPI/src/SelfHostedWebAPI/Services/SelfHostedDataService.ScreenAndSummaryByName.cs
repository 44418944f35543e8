/*
 * Turns raw JSON strings from the web API into typed requests for the ping-server service and maps
 * its results back into web models. GetScreen parses the request parameters and working state into
 * dynamic objects, resolves each "name-number" collector value into a real collector id plus a
 * mapped id, and then passes a ScreenRequest to GetPage. GetSummaryByName creates a summary by
 * name, fetches it again under a combined id, and copies its fields into a SummaryDTO.
 */
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using Seldevel.Model;
using Seldevel.Controller;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Serialization;
using System.Xml.XPath;
using ScreenService;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;
using MetaUI;
using Microsoft.AspNetCore.Authentication.Cookies;
using System.Runtime.CompilerServices;

namespace SelfHostedWebAPI.Services
{
    public partial class SelfHostedDataService : IWebDataService
    {
        async Task<IScreenResponse> IWebDataService.GetScreen(string screenName, string requestParams, string workingState, string editableSettings)
        {
            // The local names are crossed: requestParams is parsed into workingStateData and
            // workingState into requestData, but the initializer below swaps them back, so each
            // JSON still reaches the property with its own name.
            dynamic workingStateData = requestParams == null ? new ExpandoObject() : JsonConvert.DeserializeObject<ExpandoObject>(requestParams);
            dynamic requestData = workingState == null ? new ExpandoObject() : JsonConvert.DeserializeObject<ExpandoObject>(workingState);

            if (((IDictionary<string, object>)requestData).ContainsKey("CollectorId") && requestData.CollectorId.Count > 0)
            {
                foreach (dynamic collector in requestData.CollectorId)
                {
                    if (!string.IsNullOrEmpty(collector.Value))
                    {
                        // A value such as "abc-3" splits into "abc" and "3"; values with no dash
                        // or several dashes give other lengths and are left unchanged.
                        var mappedCollectors = (collector.Value as string).Split(new string[] { "-" }, StringSplitOptions.None);
                        if (mappedCollectors.Length == 2)
                        {
                            // Int32.Parse throws if the part after the dash is not an integer.
                            // Each lookup is awaited in turn, one per collector.
                            collector.MappedCollectorId = Int32.Parse(mappedCollectors[1]);
                            collector.CollectorId = (await _selfHostedPingServerService.GetVMforCollector(mappedCollectors[0])).GetCollectorID();
                        }
                    }
                }

                // The whole first collector entry is stored here, not just a number.
                requestData.MappedCollectorId = requestData.CollectorId[0];
            }

            MetaSettings editableSettings2 = null;
            if (!string.IsNullOrEmpty(editableSettings))
            {
                editableSettings2 = new MetaSettings();
                editableSettings2.Root = JsonConvert.DeserializeObject<MetaSetting>(editableSettings);
            }

            var request = new ScreenService.ScreenRequest
            {
                Page = screenName,
                RequestParams = workingStateData,
                WorkingStateData = requestData,
                EditableSettings = editableSettings2,
                ClientPlatform = "web"
            };

            return _selfHostedPingServerService.GetPage(request);
        }

        async Task<SummaryDTO> IWebDataService.GetSummaryByName(string name)
        {
            var summary = _selfHostedPingServerService.CreateNewSummary(name);
            // The id is the ExtraSummaryFlag prefix followed by the encoded session id of the new
            // summary, and it is also returned as UniqueID.
            string combinedSummaryUniqueId = CombinedSummary.ExtraSummaryFlag + IdCodec.Encode(summary.SessionId);
            var summaryFromAzure = await _selfHostedPingServerService.GetSummary(combinedSummaryUniqueId);

            var summaryDTO = new SummaryDTO();
            summaryDTO.Name = summaryFromAzure.GetName();
            summaryDTO.CanClose = true;
            summaryDTO.TargetCount = summaryFromAzure.GetItems().Count();
            summaryDTO.CanChangeTargets = true;
            summaryDTO.IsAllTargets = summaryFromAzure.IncludesRunning();
            summaryDTO.UniqueID = combinedSummaryUniqueId;
            // Editing is allowed when there is no current-user service; otherwise the user's
            // summary-management claim decides.
            summaryDTO.Editable = _currentUserService == null || await _currentUserService.HasSummaryManagementClaim();
            return summaryDTO;
        }
    }
}
