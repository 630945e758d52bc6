/*
 * Declares lookups of biller categories as a typed result and of biller details as raw text.
 */
using DorlaNia.Payment.Api.Models.BharatConnect;

namespace DorlaNia.Payment.Api.Services.Interfaces.BharatConnect
{
    public interface IBharatConnectService
    {
        Task<CategoryApiResponse> BillerCategory();
        Task<string> GetBillerInfoAsync(BillerInfoRequest billerInfoRequest);
    }
}
