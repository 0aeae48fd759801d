namespace POSServer.POSTerminals.SSI
{
    internal static class ConvertData
    {
        /// <summary>
        /// Converts any Result into the DTO returned to callers. A success that already carries a
        /// BaseResponseDTO is passed through unchanged; a failure carrying an ErrorResponse has its
        /// fields remapped; anything else falls back to the generic Result fields.
        /// </summary>
        public static CommonClasses.BaseResponseDTO ToBaseResponseDTO(this Result result)
        {
            // If the result is a successful result containing BaseResponseDTO, return it directly
            if (result is Result<CommonClasses.BaseResponseDTO> successResult)
            {
                return successResult._data;
            }

            // If the result is a failed result containing ErrorResponse, map to BaseResponseDTO
            if (result is Result<CommonClasses.ErrorResponse> failedResult)
            {
                // ErrorResponse names differ from the DTO: its error goes to msg and its
                // description goes to error, so the two texts swap places here.
                return new CommonClasses.BaseResponseDTO
                {
                    success = false,
                    code = failedResult._data.code,
                    msg = failedResult._data.error,
                    error = failedResult._data.description
                };
            }

            return new CommonClasses.BaseResponseDTO
            {
                success = result.Success,
                code = result.ErrorCode,
                msg = result.Description,
                error = result.Error
            };
        }
    }
}
