/*
 * Handles user administration under api/user behind the UserManagement authorization policy, and
 * forwards each request to an injected UserService. Lookup, edit and delete take the user id from
 * the route. The password change instead reads the id from the query string and the new password
 * from the request body, and creation may take an optional password from the query string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using SelfHostedWebAPI.Identity;
using SharedWebAPI.Models;

namespace SelfHostedWebAPI.Controllers
{
    [Authorize("UserManagement")]
    [ApiController]
    [Route("api/user")]
    public class UserController : ControllerBase
    {
        private readonly UserService _userService;

        public UserController(UserService userService)
        {
            _userService = userService;
        }

        /// <summary>
        /// This template is appended to the controller route, so it resolves to api/user/api/roles,
        /// and with no HTTP method attribute the action matches any verb.
        /// </summary>
        [Route("api/roles")]
        public WebClaimDefinition[] Claims()
        {
            return _userService.GetClaims();
        }

        [HttpGet()]
        public async Task<IEnumerable<UserDTO>> GetUsers([FromQuery]string filter = "")
        {
            return await _userService.GetUsers(filter);
        }

        [HttpGet("{id}")]
        public async Task<UserDTO> GetUser([FromRoute]string id)
        {
            return await _userService.GetUser(id);
        }

        [HttpPatch("{id}")]
        public async Task<UserDTO> EditUser([FromRoute]string id, [FromBody]UserDTO editedUser)
        {
            return await _userService.EditUser(id, editedUser);
        }

        [HttpPatch()]
        public async Task<bool> EditPassword([FromQuery]string id, [FromBody]string newPassword)
        {
            return await _userService.ChangePassword(id, newPassword);
        }

        [HttpPost()]
        public async Task<UserDTO> CreateUser([FromBody]UserDTO user, [FromQuery]string password = "")
        {
            return await _userService.CreateUser(user, password);
        }

        [HttpDelete("{id}")]
        public async Task<string> DeleteUser([FromRoute]string id)
        {
            await _userService.DeleteUser(id);
            return Messages.Deleted;
        }

        /// <summary>
        /// Combined with the controller route this resolves to POST api/user/SendActivationLink,
        /// and ApiController inference binds the plain email string from the query.
        /// </summary>
        [HttpPost]
        [Route("SendActivationLink")]
        public async Task<string> SendActivationLink(string email)
        {
            await _userService.SendActivationLink(email);

            return Messages.EMailSent;
        }
    }
}
