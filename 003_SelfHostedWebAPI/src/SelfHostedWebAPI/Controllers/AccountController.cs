/*
 * Maps the api/account endpoints onto the injected account service and does no account work
 * itself.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SelfHostedWebAPI.Identity;
using SharedWebAPI.Models;
using SharedWebAPI.Services;

namespace SelfHostedWebAPI.Controllers
{
    /// <summary>
    /// Sign in, sign out, the current user and its password, handed to the account service; a
    /// refusal answers 401 with the service's message.
    /// </summary>
    [ApiController]
    [Route("api/account")]
    public class AccountController : ControllerBase
    {
        private readonly IAccountService _accountService;

        public AccountController(IAccountService accountService)
        {
            _accountService = accountService;
        }

        /// <summary>
        /// Anonymous because the caller has no session yet; only UnauthorizedException becomes a
        /// 401 with its message, and any other exception passes on.
        /// </summary>
        [AllowAnonymous]
        [HttpPost("login")]
        public async Task<ActionResult<ServiceUser>> Login([FromBody] LoginModel model)
        {
            try
            {
                return await _accountService.Login(model);
            }
            catch (UnauthorizedException e)
            {
                return Unauthorized(e.Message);
            }
        }

        /// <summary>
        /// Open to anonymous callers; it returns the service's bool as the response body, with no
        /// error mapping.
        /// </summary>
        [AllowAnonymous]
        [HttpPost("logout")]
        public async Task<bool> Logout()
        {
            return await _accountService.Logout();
        }

        /// <summary>
        /// Also anonymous, so an unsigned caller reaches the service, which decides; its
        /// UnauthorizedException turns into a 401.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("currentuser")]
        public async Task<ActionResult<ServiceUser>> GetCurrentUser()
        {
            try
            {
                return await _accountService.GetCurrentUser();
            }
            catch (UnauthorizedException e)
            {
                return Unauthorized(e.Message);
            }
        }

        /// <summary>
        /// Needs an authenticated caller; both passwords come from the query string, and the
        /// service's result is returned as is, false included.
        /// </summary>
        [Authorize]
        [HttpPost("password")]
        public async Task<bool> ChangePassword([FromQuery] string currentPassword, [FromQuery] string newPassword)
        {
            return await _accountService.ChangePassword(currentPassword, newPassword);
        }
    }
}
