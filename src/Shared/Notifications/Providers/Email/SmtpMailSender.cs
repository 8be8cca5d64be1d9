using System.Net;
using System.Net.Mail;
using System.Net.Security;
using Valmedex.Corelib.Shared.Notifications.Models;

namespace Valmedex.Corelib.Shared.Notifications.Providers.Email;

/// <summary>
/// SMTP delivery engine, isolated for testability.
///
/// Security model:
///  - TLS enforcement and certificate validation are preserved by default.
///  - Certificate validation can be relaxed per provider via
///    <see cref="SmtpTransportSettings.IgnoreCertificateErrors"/>; the relaxation is applied
///    through <see cref="ServicePointManager.ServerCertificateValidationCallback"/> only for
///    the duration of the send, and only to connections made by that send.
/// </summary>
internal static class SmtpMailSender
{
    /// <summary>
    /// Serialises the certificate-validation override application-wide, so concurrent
    /// sends can never observe one another's (re)configured callback mid-flight.
    /// </summary>
    private static readonly SemaphoreSlim CertificateOverrideGate = new(1, 1);

    /// <summary>
    /// Set only inside the send's own async flow, so the relaxed callback accepts that send's
    /// connections and leaves every other TLS connection in the process to normal validation.
    /// </summary>
    private static readonly AsyncLocal<bool> IgnoreCertificateErrorsInThisFlow = new();

    /// <summary>
    /// Sends <paramref name="message"/> over SMTP, retrying transient failures.
    /// </summary>
    internal static Task SendAsync(
        SmtpTransportSettings settings,
        EmailMessage message,
        CancellationToken cancellationToken)
    {
        return SendWithRetryAsync(
            settings,
            ct => SendOnceAsync(settings, message, ct),
            cancellationToken);
    }

    /// <summary>
    /// Retry harness, decoupled from the SMTP transport so it can be exercised
    /// directly with deterministic attempt functions.
    /// </summary>
    internal static async Task SendWithRetryAsync(
        SmtpTransportSettings settings,
        Func<CancellationToken, Task> attemptAsync,
        CancellationToken cancellationToken)
    {
        // MaxAttempts of zero or less still yields a single attempt.
        var attempts = Math.Max(1, settings.MaxAttempts);

        // The loop has no exit condition. It ends on success, or when a catch filter fails and the
        // exception propagates on the last attempt or on a non-transient fault.
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                await attemptAsync(cancellationToken).ConfigureAwait(false);
                return;
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // The caller cancelled; that is not a transient transport failure.
                throw;
            }
            catch (Exception exception) when (attempt < attempts && IsTransient(exception))
            {
                // Delays grow with the attempt number. For example, 500 ms with 3 attempts waits
                // 500 ms, then 1000 ms. Cancellation during a delay ends the retries.
                if (settings.RetryDelayMilliseconds > 0)
                {
                    // Linear back-off keeps the added latency bounded and predictable.
                    await Task.Delay(settings.RetryDelayMilliseconds * attempt, cancellationToken)
                              .ConfigureAwait(false);
                }
            }
        }
    }

    private static async Task SendOnceAsync(
        SmtpTransportSettings settings,
        EmailMessage message,
        CancellationToken cancellationToken)
    {
        // TimeoutSeconds of 30 gives 30000 ms.
        using var client = new SmtpClient(settings.Host)
        {
            Port = settings.Port,
            EnableSsl = settings.EnableSsl,
            Credentials = new NetworkCredential(settings.Username, settings.Password),
            // SmtpClient.Timeout is in milliseconds.
            Timeout = settings.TimeoutSeconds * 1000
        };

        // A null recipient name becomes an empty display name.
        using var mail = new MailMessage(
            new MailAddress(settings.FromEmail, settings.FromName),
            new MailAddress(message.ToEmail, message.ToName ?? string.Empty))
        {
            Subject = message.Subject,
            Body = message.Body,
            IsBodyHtml = message.IsHtml
        };

        // The send ends after TimeoutSeconds or on caller cancellation, whichever comes first. A
        // timeout is not caller cancellation, so the retry harness treats it as transient.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(settings.TimeoutSeconds));
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeout.Token);

        // Ordinary sends skip the gate, so only relaxed-certificate sends are serialised.
        if (!settings.IgnoreCertificateErrors)
        {
            await client.SendMailAsync(mail, linked.Token).ConfigureAwait(false);
            return;
        }

        await RunWithCertificateValidationDisabledAsync(
            () => client.SendMailAsync(mail, linked.Token),
            linked.Token).ConfigureAwait(false);
    }

    /// <summary>
    /// Whether an SMTP failure is worth retrying. Transport/timeout faults are transient;
    /// recipient and authentication faults are deterministic and never retried.
    /// </summary>
    internal static bool IsTransient(Exception exception)
    {
        // The SmtpFailedRecipientException arm must stay ahead of the SmtpException arm, because
        // it derives from SmtpException. OperationCanceledException only reaches here when the
        // caller did not cancel, which means the per-attempt timeout fired.
        return exception switch
        {
            OperationCanceledException => true,
            TimeoutException => true,
            System.Net.Sockets.SocketException => true,
            IOException => true,
            SmtpFailedRecipientException => false,   // bad address: never retry
            SmtpException smtp => smtp.StatusCode
                is SmtpStatusCode.GeneralFailure
                or SmtpStatusCode.ServiceNotAvailable
                or SmtpStatusCode.MailboxBusy or SmtpStatusCode.LocalErrorInProcessing or SmtpStatusCode.InsufficientStorage,
            _ => false
        };
    }

    /// <summary>
    /// Runs <paramref name="send"/> with the global certificate-validation callback
    /// temporarily replaced by one that accepts every certificate within the send's own
    /// async flow and hands other connections to the previous callback, restoring the
    /// previous callback afterwards under a process-wide lock.
    ///
    /// Use only where a provider legitimately presents a mismatched or self-signed
    /// certificate that cannot be rotated. The override is active for the full
    /// duration of the send.
    /// </summary>
    internal static async Task RunWithCertificateValidationDisabledAsync(
        Func<Task> send,
        CancellationToken cancellationToken = default)
    {
        // The gate is taken before the current callback is read, so each override captures the
        // real previous callback and never another send's wrapper. The wait sits outside the try,
        // so a cancelled wait does not release a slot it never took.
        await CertificateOverrideGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var originalCallback = ServicePointManager.ServerCertificateValidationCallback;
            // With no previous callback, other connections pass only when there are no policy
            // errors at all.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                IgnoreCertificateErrorsInThisFlow.Value
                || (originalCallback?.Invoke(sender, certificate, chain, errors) ?? errors == SslPolicyErrors.None);
            // Set inside this async method, the flag reaches the awaited send but never flows back
            // to the caller, so only this send's connections skip validation.
            IgnoreCertificateErrorsInThisFlow.Value = true;
            try
            {
                await send().ConfigureAwait(false);
            }
            finally
            {
                // The previous callback is restored even when the send throws, before the gate is
                // released.
                ServicePointManager.ServerCertificateValidationCallback = originalCallback;
            }
        }
        finally
        {
            CertificateOverrideGate.Release();
        }
    }
}
