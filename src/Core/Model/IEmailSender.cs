/*
 * Asynchronous email contract whose optional analytics tuple carries an event name, a key and a
 * value.
 */
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Model;

public interface IEmailSender
{
    Task<bool> SendEmailAsync(string recipient, string dialogBodyIfNullOrEmpty,
        (string appInsightsEvent, string key, string value)? successAnalytics = null);
}
