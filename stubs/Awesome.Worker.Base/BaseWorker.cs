// Stand-in for the maker's worker library (Awesome.Worker.Base): a named job run on a timer, never overlapping.
using System;
using System.Threading;
using Serilog;

namespace Awesome.Worker.Base
{
    public abstract class BaseWorker : IDisposable
    {
        private readonly string _name;
        private readonly TimeSpan _interval;
        private readonly bool _runOnStart;
        private readonly object _running = new object();
        private Timer _timer;

        protected BaseWorker(string name, TimeSpan interval, bool runOnStart, ILogger logger)
        {
            _name = name;
            _interval = interval;
            _runOnStart = runOnStart;
            Logger = logger;
        }

        protected ILogger Logger { get; }

        public abstract void Elapsed();

        public void Start()
        {
            _timer = new Timer(_ => Run(), null, _runOnStart ? TimeSpan.Zero : _interval, _interval);
            Logger.Information("Worker {Name} started", _name);
        }

        private void Run()
        {
            if (!Monitor.TryEnter(_running))
                return;
            try
            {
                Elapsed();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Worker {Name} failed", _name);
            }
            finally
            {
                Monitor.Exit(_running);
            }
        }

        public void Dispose() => _timer?.Dispose();
    }
}
