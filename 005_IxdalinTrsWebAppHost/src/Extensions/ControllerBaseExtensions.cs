/*
 * Turns controller error cases into problem-details responses. Every helper builds a Problem
 * holding only a title and a numeric status through the shared CreateProblem. It passes that
 * Problem to the matching ControllerBase result factory, then restricts the result's content types
 * to application/problem+json. The status in the body and the status of the result are set
 * separately in each helper, so changing one means changing the other.
 */
using System;
using Iqsight.Config.Openface.Generated.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Ixdalin.Trs.WebApp.Host.Extensions
{
    /// <summary>
    /// Controller base extension class.
    /// </summary>
    internal static class ControllerBaseExtensions
    {
        public static IActionResult BadRequestProblem(this ControllerBase controllerBase, string error)
        {
            var problem = CreateProblem(StatusCodes.Status400BadRequest, error);
            var result = controllerBase.BadRequest(problem);
            // Adding to ContentTypes limits output formatting to this media type; without it the
            // type would come from ordinary content negotiation.
            result.ContentTypes.Add("application/problem+json");
            return result;
        }

        public static IActionResult NotImplementedProblem(this ControllerBase controllerBase, string endpoint)
        {
            // Reported with status 400 and a BadRequest result, like BadRequestProblem, with the
            // endpoint name inside the title, e.g. "Endpoint foo is not implemented".
            var problem = CreateProblem(StatusCodes.Status400BadRequest, "Endpoint " + endpoint + " is not implemented");
            var result = controllerBase.BadRequest(problem);
            result.ContentTypes.Add("application/problem+json");
            return result;
        }

        public static IActionResult InternalServerErrorProblem(
            this ControllerBase controllerBase,
            Exception exception)
        {
            // The exception's Message becomes the title as it is, so whatever text the exception
            // carries is sent to the client in the 500 body.
            var problem = CreateProblem(StatusCodes.Status500InternalServerError, exception.Message);
            var result = controllerBase.StatusCode(StatusCodes.Status500InternalServerError, problem);
            result.ContentTypes.Add("application/problem+json");
            return result;
        }

        /// <summary>A not found error message for a camera id should be returned.</summary>
        /// <param name="controllerBase">The controller base instance.</param>
        /// <param name="cameraId">The camera id.</param>
        public static IActionResult CameraNotFoundProblem(this ControllerBase controllerBase, Guid cameraId)
        {
            var problem = CreateProblem(StatusCodes.Status404NotFound, $"Camera with id {cameraId} was not found");
            var result = controllerBase.NotFound(problem);
            result.ContentTypes.Add("application/problem+json");
            return result;
        }

        public static IActionResult ServiceNotFoundProblem(
            this ControllerBase controllerBase,
            string? serviceId,
            Stage? stage)
        {
            // Four messages, chosen by which inputs are present. Id "a" with a stage gives
            // "Service a was not found for stage X", and id "a" alone gives "Service a was not
            // found". A stage alone gives "No services found for stage X", and neither gives "No
            // services found".
            var message = serviceId != null
                ? stage.HasValue ? $"Service {serviceId} was not found for stage {stage}" :
                  $"Service {serviceId} was not found"
                : stage.HasValue
                    ? $"No services found for stage {stage}"
                    : "No services found";

            var problem = CreateProblem(StatusCodes.Status404NotFound, message);
            var result = controllerBase.NotFound(problem);
            result.ContentTypes.Add("application/problem+json");
            return result;
        }

        /// <summary>Web Socket not possible for camera error message.</summary>
        /// <param name="controllerBase">The controller base instance.</param>
        /// <param name="cameraId">The camera id.</param>
        /// <param name="message">The error message.</param>
        public static IActionResult WebSocketProblem(this ControllerBase controllerBase, Guid cameraId, string message)
        {
            // The caller's message is appended after the camera id, so the title ends with
            // "because of: " followed by that message.
            var problem = CreateProblem(StatusCodes.Status500InternalServerError,
                $"Web Socket for camera id {cameraId} can not be used because of: {message}");
            var result = controllerBase.StatusCode(StatusCodes.Status500InternalServerError, problem);
            result.ContentTypes.Add("application/problem+json");
            return result;
        }

        /// <summary>
        /// Status is a long here to match the Problem model, and only Title and Status are
        /// assigned.
        /// </summary>
        private static Problem CreateProblem(long status, string title)
        {
            return new Problem { Title = title, Status = status };
        }
    }
}
