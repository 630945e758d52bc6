/*
 * Fetches a transaction's status by id or by reference through the transaction database service
 * and wraps it in a ResponseModel with a status flag and a message. A zero id and a blank
 * reference count as absent before the check, and the caller's request model is changed in place.
 */
using DorlaNia.Payment.Api.Database.Interfaces;
using DorlaNia.Payment.Api.Models.Account;
using DorlaNia.Payment.Api.Models.TransactionVm;
using DorlaNia.Payment.Api.Services.Interfaces;
using Nexus.Models;

namespace DorlaNia.Payment.Api.Services.Concrete
{
    public class TransactionService : ITransactionService
    {
        readonly IHttpContextHelper _httpContextHelper;
        readonly ITransactionDbService _transactionDbService;
        private readonly IUserService _userService;
        private readonly ILoggingService _loggingService;

        public TransactionService(
            ITransactionDbService transactionDbService,
            IUserService userService,
            IHttpContextHelper httpContextHelper,
            ILoggingService loggingService
            
            )
        {
            this._httpContextHelper = httpContextHelper;
            _transactionDbService = transactionDbService;
            _userService = userService;
            _loggingService = loggingService;
        }
        private SessionDataModel UserData => _httpContextHelper?.UserData;

        public async Task<ResponseModel<TransactionStatusResponse>> GetStatusAsync(TransactionStatusRequest model)
        {
            var response = new ResponseModel<TransactionStatusResponse>();
            // An id of 0 is turned into null so that 0 counts as not given. With id 0 and
            // reference "  ", both become null, and the method returns the error below without
            // touching the database.
            if (model.TransactionId == 0)
            {
                model.TransactionId = null;
            }
            if (string.IsNullOrWhiteSpace(model.TransactionReference))
            {
                model.TransactionReference = null;
            }
            if (model.TransactionId==null && string.IsNullOrWhiteSpace(model.TransactionReference))
            {
                response.Status = false;
                response.Message = "Please provide either TransactionId or TransactionReference for fetching status";
                return response;
            }
            // The normalised model is passed on, so the database receives null instead of 0 or
            // whitespace.
            response.Data = await _transactionDbService.GetStatusAsync(model);
            // When nothing matches, Status is not set and only the message changes.
            if (response.Data == null)
            {
                response.Message = "No Record found";
            }
            else
            {
                response.Status = true;
                response.Message = "Record fetched successfully";
            }
            return response;
        }
    }
}
