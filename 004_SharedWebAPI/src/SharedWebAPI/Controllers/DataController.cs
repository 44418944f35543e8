/*
 * An authorized HTTP API under api/data that hands each request to an injected IWebDataService and
 * returns its result. Only the PP2 file actions add logic of their own. Download turns the web ID
 * into a session ID to find the collector, fetches its samples, and builds a file name from the
 * target host plus the matching agent's name when there is one. Import reads the upload fully into
 * memory, normalizes an optional summary ID, and returns the new collector's web ID.
 */
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using SharedWebAPI.Wisdom;
using App.Resources;
using BandwidthTests;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace SharedWebAPI.Controllers
{
    [Route("api/data")]
    [Authorize]
    [ApiController]
    public class DataController : ControllerBase
    {
        /// <summary>
        /// Set once by the constructor; every action delegates to this service.
        /// </summary>
        private readonly IWebDataService _webDataService;

        public DataController(IWebDataService webDataService)
        {
            _webDataService = webDataService;
        }

        [Route("DataPointBuckets")]
        [HttpGet]
        public async Task<DataPointBucketResult> DataPointBuckets([FromQuery] string targetId, [FromQuery] DateTime startTime, [FromQuery] DateTime endTime, [FromQuery] double periodSeconds, [FromQuery] bool includeJitter)
        {
            return await _webDataService.DataPointBuckets(targetId, startTime, endTime, periodSeconds, includeJitter);
        }

        [Route("ColumnDefs")]
        [HttpGet]
        public System.Collections.Generic.IEnumerable<ColumnDefDTO> ColumnDefs([FromQuery] string uniqueID)
        {
            return _webDataService.GetColumnDefs(uniqueID);
        }

        [Route("TraceGraphRows")]
        [HttpGet]
        public async Task<TraceGraphRowsDTO> TraceGraphRows(
            [FromQuery] IRowUpdateRequest[] requests,
            [FromQuery] string[] columnNames,
            [FromQuery] ListType listType,
            [FromQuery] string uniqueID)
        {
            return await _webDataService.BuildTraceGraphRowsDTO(requests, columnNames, listType, uniqueID);
        }

        [Route("GetDefaultTraceHistory")]
        [HttpGet]
        public string[] GetDefaultTraceTargetHistory()
        {
            return _webDataService.GetTraceHistory();
        }

        [Route("DownloadPP2File")]
        [HttpGet]
        public async Task<IActionResult> DownloadPP2File([FromQuery(Name = "ID")] string collectorID, [FromQuery(Name = "BeginTime")] DateTime? beginTime, [FromQuery(Name = "EndTime")] DateTime? endTime, [FromQuery(Name = "MaxSamples")] int? maxSamples)
        {
            // A missing or empty ID throws before any service call is made.
            if (string.IsNullOrEmpty(collectorID))
            {
                throw new Exception(StringTable.GetString165());
            }
            // The collector is looked up by the session ID taken from the web ID, while GetPP2Data
            // below receives the raw web ID string.
            var col = await _webDataService.GetCollectorBySessionId(Pp2Summary.FromWebID(collectorID).GetSessionID());
            if (col == null)
                throw new NotFoundException(StringTable.GetString166() + collectorID + StringTable.GetString167());
            // Omitted query values are replaced before the call: BeginTime becomes
            // DateTime.MinValue, EndTime becomes default(DateTime), and MaxSamples becomes -1. The
            // service decides what these values mean.
            var data = await _webDataService.GetPP2Data(collectorID, beginTime ?? DateTime.MinValue, endTime ?? default(DateTime), maxSamples ?? -1);
            var fileName = col.TargetHost.PreferredName;

            // The agent list is fetched only when the collector has a SentinelID. The first agent
            // whose UniqueID matches supplies the name, which is appended only if it is non-empty.
            // For example, host db01 with agent east gives db01, then the separator string, then
            // east.
            if (!string.IsNullOrEmpty(col.SentinelID))
            {
                var agents = await _webDataService.GetAgentsListWithDetails();
                var managed = agents.FirstOrDefault(r => r.UniqueID == col.SentinelID)?.Name;
                if (!string.IsNullOrEmpty(managed))
                {
                    fileName += StringTable.GetString168() + managed;
                }
            }
            // The name is slugged with '-' before the suffix is added, so the slug step never
            // alters the suffix.
            return File(data, StringTable.GetString169(), FileNameSlug.Create(fileName, '-') + StringTable.GetString170());
        }

        [Route("ImportPP2File/{summaryId?}")]
        [HttpPost]
        [Consumes("application/octet-stream", "multipart/form-data")]
        public async Task<string> ImportPP2File([FromRoute]string summaryId, [FromForm]IFormFile file)
        {
            byte[] filebytes;
            // The whole upload is buffered in memory because the service takes a byte array.
            using (var ms = new System.IO.MemoryStream())
            {
                await file.CopyToAsync(ms);
                filebytes = ms.ToArray();
            }

            // The route segment is optional, so a null or empty summaryId reaches the service
            // unchanged.
            if (!string.IsNullOrEmpty(summaryId))
            {
                summaryId = SummaryIdNormalizer.Normalize(summaryId).GetSummaryID();
            }

            var collectorId = await _webDataService.ImportPP2File(summaryId, filebytes);

            // The collector ID is wrapped in Pp2Summary to produce a web ID, the form
            // DownloadPP2File reads back through FromWebID.
            var dto = new Pp2Summary(collectorId);
            return dto.GetWebID();
        }

        [HttpPost("[action]")]
        public async Task<int> AddFeedback([FromBody] FeedbackDTO newFeedback)
        {
            return await _webDataService.AddFeedback(newFeedback);
        }


        [Route("GetWisdomDefaultTimeRange")]
        [HttpGet]
        public async Task<Seldevel.Common.DateTimeRange> GetWisdomDefaultTimeRange([FromQuery]string id, [FromQuery]int periodMinutes)
        {
            return await _webDataService.GetWisdomDefaultTimeRange(id, periodMinutes);
        }

        // GET api/data/RunTargetWisdomTests?id={string}&startTime={DateTime}&endTime={DateTime}&includeDetails={boolean}&testIds={}
        [Route("RunTargetWisdomTests")]
        [HttpGet]
        public async Task<WisdomInsight> RunTargetWisdomTests([FromQuery]string id, [FromQuery]DateTime startTime, [FromQuery]DateTime endTime, [FromQuery]bool includeDetails, [FromQuery]WisdomTestId[] testIds = null)
        {
            // testIds stays null when the query omits it and is passed on as is.
            return await _webDataService.RunTargetWisdomTests(id, startTime, endTime, includeDetails, testIds);
        }
    }
}
