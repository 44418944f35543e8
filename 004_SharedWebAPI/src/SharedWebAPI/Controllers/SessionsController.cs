/*
 * Exposes session listing and bulk session commands over HTTP to callers that meet the
 * SessionManagement policy, passing every request straight to the injected IWebDataService. The
 * read returns the service's snapshot array. The write actions all funnel into
 * PerformSessionListCommand, either by wrapping a bare ID array in a command with a fixed type or
 * by forwarding a client-built command as it is.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using System.Threading.Tasks;

namespace SharedWebAPI.Controllers
{
    [Authorize(Policy = "SessionManagement")]
    [Route("api/[controller]")]
    public class SessionsController : ControllerBase
    {

        #region Private Fields

        private readonly IWebDataService _dataService;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Injection-ready constructor.
        /// </summary>
        public SessionsController(IWebDataService dataService)
        {
            _dataService = dataService;
        }

        #endregion Public Constructors

        #region Public Methods

        [HttpGet]
        public async Task<WebSessionSnapshot[]> GetSessionsList()
        {
            return await _dataService.GetSessionsList();
        }

        /// <summary>
        /// The leading slash makes this template absolute, so the action is served at the
        /// application root instead of under api/Sessions.
        /// </summary>
        [HttpPatch("/")]
        public async Task<bool> OpenSessions([FromBody] string[] sessionIDs)
        {
            await _dataService.PerformSessionListCommand(new SessionListCommand
            {
                IDs = sessionIDs,
                Type = SessionListCommandType.OPEN
            });
            // True comes back once the command completes; a failure inside the service surfaces as
            // an exception, not as false.
            return true;
        }

        [HttpDelete("/")]
        public async Task<bool> DeleteSessions([FromBody] string[] sessionIDs)
        {
            await _dataService.PerformSessionListCommand(new SessionListCommand
            {
                IDs = sessionIDs,
                Type = SessionListCommandType.DELETE
            });
            return true;
        }

        [HttpPatch("/PerformSessionListCommand")]
        public async Task<bool> PerformSessionListCommand([FromBody] SessionListCommand command)
        {
            await _dataService.PerformSessionListCommand(command);
            return true;
        }

        #endregion Public Methods
    }
}
