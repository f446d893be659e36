/*
 * Base class for a hosted background job: StartAsync links a cancellation source to the host's
 * token and starts the subclass's ExecuteAsync, and StopAsync cancels that source, waits for the
 * job, then asks the host to stop the whole application.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;

namespace SurfaceMLService
{
    abstract public class BGService : IHostedService, IDisposable
    {
        private readonly IHostApplicationLifetime _hostApplicationLifetime;
        private Task _executingTask;
        private CancellationTokenSource _stoppingCts;
        protected abstract Task ExecuteAsync(CancellationToken stoppingToken);

        public BGService(IHostApplicationLifetime hostApplicationLifetime)
        {
            _hostApplicationLifetime = hostApplicationLifetime;
        }

        public virtual Task StartAsync(CancellationToken cancellationToken)
        {
            _stoppingCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            _executingTask = ExecuteAsync(_stoppingCts.Token);

            // A job that finished synchronously is returned so the host sees its result or
            // exception; otherwise startup continues while the job runs.
            if (_executingTask.IsCompleted)
                return _executingTask;

            return Task.CompletedTask;
        }

        protected void StopAsyncSelf()
        {
            StopAsync(_stoppingCts.Token);
        }
        public virtual async Task StopAsync(CancellationToken cancellationToken)
        {
            if (_executingTask == null)
            {
                return;
            }
            try
            {
                _stoppingCts.Cancel();
            }
            finally
            {
                // Task.Delay never ends unless the caller's token is cancelled, so this waits for
                // either the job or that cancellation.
                await Task.WhenAny(_executingTask, Task.Delay(Timeout.Infinite, cancellationToken));
            }
            _hostApplicationLifetime.StopApplication();
        }

        public virtual void Dispose()
        {
            _stoppingCts?.Cancel();
        }
    }
}
