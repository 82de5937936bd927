/*
 * Synchronous counterpart of IEmailSender that takes the same optional analytics tuple and returns
 * a bool.
 */
namespace Lightning.MAUI.Core.Model;

public interface IPhoneDialer
{
    bool Call(string number, string dialogBodyIfNullOrEmpty,
        (string appInsightsEvent, string key, string value)? successAnalytics = null);
}
