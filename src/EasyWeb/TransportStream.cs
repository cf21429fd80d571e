/*
 * Wraps a connected socket as an HTTP or HTTPS byte stream whose resolve, write, read and close
 * operations run one at a time on a private worker thread and report back through callbacks. Each
 * public call packs its arguments into a state object and queues a Task with three callbacks. The
 * work step runs on the worker, while the progress and completion steps run only when the owner
 * calls Update, so Update must be called regularly from the thread that should receive results.
 * Start must be called with a connected socket before any write, read or close, because it picks
 * the raw or TLS path and creates the stream those paths use. The TLS handshake is put off until
 * the first TLS operation, and a static Pool hands out and takes back instances.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace EasyWeb
{
    /// <summary>
    /// 网络传输流
    /// </summary>
    /// <remarks>
    /// 封装Socket创建一个TCP/IP的传输流,可选择是否启用https(TLS)
    /// 所有异步操作都采用回调的模式,使用者需要关注传人的回调参数
    /// 
    /// </remarks>
    class TransportStream
    {
        /// <summary>
        /// 封装异步操作的控制器和进度的访问
        /// </summary>
        /// <remarks>
        /// 用于控制异步操作的控制器,也用于获取异步操作的进度,进度取值范围为0到1
        /// 
        /// </remarks>
        public class TaskControl
        {
            /// <summary>
            /// Set only by Cancel and never reset, so a control that has been canceled stays
            /// canceled; the worker and the caller's thread both read it without a lock.
            /// </summary>
            private bool canceled_ = false;
            /// <summary>
            /// Kept in the range 0 to 1; in this class only the write work steps set it, straight
            /// to 1 when their copy loop ends.
            /// </summary>
            private double progress_ = 0;
            /// <summary>
            /// Holds the message plus stack trace of the most recent caught exception; a later
            /// exception overwrites an earlier one.
            /// </summary>
            public string Error = null;

            /// <summary>
            /// 重要属性,影响异步操作过程能否继续
            /// </summary>
            public bool Canceled
            {
                get { return canceled_; }
            }

            /// <summary>
            /// 跳出异步操作过程
            /// </summary>
            public void Cancel()
            {
                // Cancellation is cooperative: work loops check Canceled between chunks, so a
                // socket read or write that is already blocking is not interrupted.
                this.canceled_ = true;
            }

            /// <summary>
            /// 进度,该属性在回调函数中被设置,在UI线程中使用
            /// </summary>
            public double Progress
            {
                get {
                    double prog = 0;
                    // The getter and setter share one lock because the value is written on the
                    // worker thread and read on the caller's thread.
                    lock (this)
                    {
                        prog = progress_;
                    }
                    return prog;
                }
                set {
                    lock (this)
                    {
                        progress_ = value;
                    }
                }
            }
        }

        /// <summary>
        /// 封装一个异步操作的三个回调过程和异步操作的状态
        /// </summary>
        private class Task
        {
            /// <summary>
            /// Workproc runs on the worker thread; update and oncomplete are invoked later from
            /// WorkingThread.Update on whichever thread calls it.
            /// </summary>
            private TransportStream.Callback workproc_;
            private TransportStream.Callback update_;
            private TransportStream.Callback oncomplete_;
            private object state_;
            private TransportStream.TaskControl control_;

            public Task(TaskControl control, Callback workproc, Callback update, Callback oncomplete, object state)
            {
                this.workproc_ = workproc;
                this.oncomplete_ = oncomplete;
                this.update_ = update;
                this.control_ = control;
                this.state_ = state;
            }

            /// <summary>
            /// 异步操作时创建的控制器,用于标记是否取消操作
            /// </summary>
            public TaskControl Control
            {
                get { return control_; }
            }

            /// <summary>
            /// 任务过程回调
            /// </summary>
            /// <remarks>
            /// 任务过程回调用于实现异步请求操作过程,该回调过程在工作线程中执行
            /// 该回调过程执行完后会返回主线程执行回调
            /// </remarks>
            public Callback Workproc
            {
                get { return workproc_; }
            }

            /// <summary>
            /// 更新过程回调
            /// </summary>
            /// <remarks>
            /// 更新过程回调用与中间传输状态更新,该回调过程在主UI线程中执行
            /// </remarks>
            public Callback Update
            {
                get { return update_; }
            }

            /// <summary>
            /// 完成过程回调
            /// </summary>
            /// <remarks>
            /// 当异步操作完成则该回调过程会在UI主线程中执行
            /// </remarks>
            public Callback OnComplete
            {
                get { return oncomplete_; }
            }

            /// <summary>
            /// 异步操作时传入的状态变量
            /// </summary>
            public object State
            {
                get { return state_; }
            }

            /// <summary>
            /// 封装了Control的取消属性
            /// </summary>
            public bool Canceled
            {
                // Reads the shared control, so a Cancel made through the TaskControl returned to
                // the caller is seen here by the worker.
                get {  return control_.Canceled; }
            }
        }

        /// <summary>
        /// 内部工作线程对象
        /// </summary>
        /// <remarks>
        /// 内部工作线程对象用于实现异步操作,工作过程在该工作线程中执行
        /// </remarks>
        private class WorkingThread
        {
            private Thread thread_;
            /// <summary>
            /// Initial count 1 lets the first pass of Run go on at once; AddTask and Terminate each
            /// raise the count by one, and each pass of Run waits once with a 10 ms timeout, so the
            /// loop also wakes by polling.
            /// </summary>
            private Semaphore sem_ = new Semaphore(1, 999999);
            /// <summary>
            /// Filled by AddTask on the caller's thread and drained by Run; guarded by locking the
            /// queue itself.
            /// </summary>
            private Queue<Task> work_queue_ = new Queue<Task>();
            /// <summary>
            /// Filled by Run after a work step and drained by Update; guarded by locking the queue
            /// itself.
            /// </summary>
            private Queue<Task> done_queue_ = new Queue<Task>();
            /// <summary>
            /// The task whose work step is running right now, or null; Update reads it to call that
            /// task's progress callback.
            /// </summary>
            private TransportStream.Task curTask_ = null;
            private object curTaskLock_ = new object();
            private bool loop_ = true;

            public WorkingThread()
            {
                // The thread starts as soon as the object is built, and as a foreground thread it
                // keeps running until Terminate sets loop_ to false.
                thread_ = new Thread(Run);
                thread_.Start();
            }

            /// <summary>
            /// 该属性用于判断线程是否还继续执行
            /// </summary>
            public bool Loop
            {
                get { return loop_; }
            }

            /// <summary>
            /// 清空任务队列并通知线程退出
            /// </summary>
            public void Terminate()
            {
                // Pending tasks are dropped, so they never run and get no completion call; a work
                // step already running finishes, and done_queue_ is left as is so Update can still
                // deliver its completion.
                lock (work_queue_)
                {
                    work_queue_.Clear();
                    loop_ = false;
                    // Wakes Run at once so it sees loop_ false without waiting out the 10 ms
                    // timeout.
                    sem_.Release();
                    thread_ = null;
                }
            }

            /// <summary>
            /// 将一个异步操作追加到工作线程中,当工作线程就绪时会被触发执行
            /// </summary>
            public void AddTask(Task task)
            {
                lock (work_queue_)
                {
                    work_queue_.Enqueue(task);
                }
                // Released outside the lock, one count per queued task.
                sem_.Release();
            }

            /// <summary>
            /// 处理那些已经完成的异步操作和正在进行的异步操作,该方法在UI主线程中每次Update调用时执行
            /// </summary>
            /// <remarks>
            /// 工作线程执行完一个异步操作后该操作不是立刻执行完成回调,而是等待主线程Update调用时会执行完成回调
            /// 状态更新回调,当前正在进行的异步操作的状态更新回调也在主线程Update对应的该方法中执行
            /// </remarks>
            public void Update()
            {
                TransportStream.Task task = null;
                bool next = true;
                // Drains every finished task on each call, invoking completions in the order the
                // worker finished them.
                while (next)
                {
                    task = null;
                    next = false;
                    lock (done_queue_)
                    {
                        if (done_queue_.Count > 0)
                        {
                            next = true;
                            task = done_queue_.Dequeue();
                        }
                    }
                    if (task != null)
                    {
                        try
                        {
                            // OnComplete is not null here because Run only puts tasks with a
                            // completion callback into done_queue_.
                            task.OnComplete(task.Control, task.State);
                        }
                        catch (Exception ex)
                        {
                            // An exception from a completion callback is recorded on the control
                            // and not rethrown, so the remaining finished tasks still get
                            // delivered.
                            task.Control.Error = ex.Message + ex.StackTrace;
                        }
                    }
                }
                // Takes a snapshot under the lock and invokes the callback outside it, so a slow
                // progress callback never blocks the worker from updating curTask_.
                lock (curTaskLock_)
                {
                    task = curTask_;
                }
                // At most one progress call per Update, made after all finished tasks have been
                // delivered.
                if (task != null && task.Update != null)
                {
                    try
                    {
                        task.Update(task.Control, task.State);
                    }
                    catch (Exception ex)
                    {
                        task.Control.Error = ex.Message + ex.StackTrace;
                    }
                }
            }

            private void Run()
            {
                while (loop_)
                {
                    // Either a queued task or the timeout wakes the loop; after a timeout the
                    // queue is checked anyway, so a task is never missed.
                    sem_.WaitOne(10);
                    TransportStream.Task task = null;
                    lock (work_queue_)
                    {
                        if (work_queue_.Count > 0)
                        {
                            task = work_queue_.Dequeue();
                        }
                    }
                    if (task != null)
                    {
                        // A task canceled before it starts skips its work step but is still queued
                        // for completion, so its completion callback can see Canceled.
                        if (!task.Canceled)
                        {
                            lock (curTaskLock_)
                            {
                                curTask_ = task;
                            }
                            try
                            {
                                // An exception escaping the work step is stored in Control.Error,
                                // and the task still goes through the done queue like a normal
                                // finish.
                                task.Workproc(task.Control, task.State);
                            }
                            catch (Exception ex)
                            {
                                task.Control.Error = ex.Message + ex.StackTrace;
                            }
                            // Tasks without a completion callback are dropped once their work step
                            // ends.
                            if (task.OnComplete != null)
                            {
                                lock (done_queue_)
                                {
                                    done_queue_.Enqueue(task);
                                }
                            }
                            // Cleared only after the task is in done_queue_, so for a short time
                            // the same task can be both current and finished.
                            lock (curTaskLock_)
                            {
                                curTask_ = null;
                            }
                        }
                        else
                        {
                            if (task.OnComplete != null)
                            {
                                lock (done_queue_)
                                {
                                    done_queue_.Enqueue(task);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 异步操作回调
        /// </summary>
        /// <param name="control">异步操作的控制器</param>
        /// <param name="state">异步操作的附带状态</param>
        public delegate void Callback(TaskControl control, object state);

        /// <summary>
        /// 数据异步操作回调
        /// </summary>
        /// <param name="control">异步操作的控制器</param>
        /// <param name="state">异步操作的附带状态</param>
        /// <param name="data">传输的数据</param>
        public delegate void DataCallback(TaskControl control, object state, byte[] data);

        /// <summary>
        /// 域名/IP解析回调
        /// </summary>
        /// <param name="control">异步操作的控制器</param>
        /// <param name="state">异步操作的附带状态</param>
        /// <param name="addr">得到了远端的IP地址</param>
        public delegate void ResolveCallback(TaskControl control, object state, System.Net.IPAddress addr);

        /// <summary>
        /// 取服务器地址异步操作过程的上下文状态状态结构
        /// </summary>
        private class ResolveState
        {
            public object State;
            public string IpOrHost;
            public IPAddress Address;
            /// <summary>
            /// Set on the worker thread by ResolveFunction and read on the caller's thread by
            /// ResolveComplete to choose Fail or Success.
            /// </summary>
            public bool Failed;
            public ResolveCallback Success;
            public Callback Fail;
            public string Error;
        }

        /// <summary>
        /// 原始数据发送异步操作过程的上下文状态结构
        /// </summary>
        private class RawWriteState
        {
            public object State;
            /// <summary>
            /// Read from its current position up to Length by the write work step.
            /// </summary>
            public Stream Stream;
            public bool Failed;
            public Callback Success;
            public Callback Fail;
            public Callback Update;
        }

        /// <summary>
        /// 原始数据接收异步操作过程的上下文状态结构
        /// </summary>
        private class RawReadState
        {
            public object State;
            /// <summary>
            /// Single-slot handoff: non-null means a chunk is waiting for the caller's thread, and
            /// the worker will not read again until RawReadUpdate sets it back to null.
            /// </summary>
            public byte[] Data;
            public bool Failed;
            public DataCallback Read;
            public Callback Success;
            public Callback Fail;
            public Callback Update;
            /// <summary>
            /// Guards Data, which the worker writes and the caller's thread reads and clears.
            /// </summary>
            public object Lock = new object();
        }

        /// <summary>
        /// 原始数据关闭异步操作过程的上下文状态结构
        /// </summary>
        private class RawCloseState
        {
            public object State;
            public bool Failed;
            public Callback Success;
            public Callback Fail;
        }

        /// <summary>
        /// 证书认证对象
        /// </summary>
        /// <remarks>
        /// 该对象用于对TSL基于证书认证,证书链须能验证到系统信任的根证书,且证书须与连接的主机名相符
        /// </remarks>
        private class CertificateVerifyer : Org.BouncyCastle.Crypto.Tls.ICertificateVerifyer
        {
            private string host_;

            public CertificateVerifyer(string host)
            {
                host_ = host;
            }

            public bool IsValid(Org.BouncyCastle.Asn1.X509.X509CertificateStructure[] certs)
            {
                using (X509Chain chain = new X509Chain())
                {
                    // Revocation is not checked, so chain building relies only on signatures,
                    // validity periods and trust in the system root store.
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    // Starts at index 1: certs[0] is treated as the server's own certificate and
                    // the rest are offered as intermediates for building the chain.
                    for (int i = 1; i < certs.Length; i++)
                    {
                        chain.ChainPolicy.ExtraStore.Add(X509CertificateLoader.LoadCertificate(certs[i].GetEncoded()));
                    }
                    // An empty certs array throws at certs[0], and that exception leaves IsValid.
                    X509Certificate2 cert = X509CertificateLoader.LoadCertificate(certs[0].GetEncoded());
                    // Both checks must pass: a chain to a trusted root and a certificate name that
                    // matches the host taken from the URI in Start.
                    return chain.Build(cert) && cert.MatchesHostname(host_);
                }
            }
        }

        /// <summary>
        /// TLS数据发送异步操作过程的上下文状态结构
        /// </summary>
        private class TlsWriteState
        {
            public object State;
            public Stream Stream;
            public bool Failed;
            public Callback Success;
            public Callback Fail;
            public Callback Update;
        }

        /// <summary>
        /// TLS数据接收异步操作过程的上下文状态结构
        /// </summary>
        private class TlsReadState
        {
            public object State;
            public byte[] Data;
            public bool Failed;
            public DataCallback Read;
            public Callback Success;
            public Callback Fail;
            public Callback Update;
            public object Lock = new object();
        }

        /// <summary>
        /// TLS数据关闭异步操作过程的上下文状态结构
        /// </summary>
        private class TlsCloseState
        {
            public object State;
            public bool Failed;
            public Callback Success;
            public Callback Fail;
        }

        /// <summary>
        /// Created in Start for https and passed to the handshake in HandshakeIfNeed.
        /// </summary>
        private Org.BouncyCastle.Crypto.Tls.ICertificateVerifyer certificateVerifyer_;

        /// <summary>
        /// True until the first TLS write, read or close performs the handshake.
        /// </summary>
        private bool handshake_ = true;
        /// <summary>
        /// Set by Start and used by every later write, read, close, Update and Dispose to pick the
        /// raw or the TLS path.
        /// </summary>
        private bool tlsEnabled_;
        private Socket socket_;
        private WorkingThread thread_;

        /// <summary>
        /// Used only on the http path; stays null if Start never chose http.
        /// </summary>
        private NetworkStream socketStreamRaw_;

        /// <summary>
        /// Used only on the https path, as the transport under protocolHandler_.
        /// </summary>
        private NetworkStream socketStreamTls_;
        private Org.BouncyCastle.Crypto.Tls.TlsProtocolHandler protocolHandler_;

        /// <summary>
        /// 构造函数
        /// </summary>
        public TransportStream()
        {
            // Every instance owns a running worker thread from the moment it is built.
            thread_ = new WorkingThread();
        }

        /// <summary>
        /// 追加异步操作到工作线程中去
        /// </summary>
        /// <param name="workproc">工作过程回调</param>
        /// <param name="update">状态更新过程回调</param>
        /// <param name="oncomplete">完成操作过程回调</param>
        /// <param name="state">异步操作的上下文状态</param>
        /// <returns>控制器对象</returns>
        private TaskControl QueueTaskItem(Callback workproc, Callback update, Callback oncomplete, object state)
        {
            // A new control per operation, returned to the caller for cancellation, progress and
            // error text.
            TaskControl control = new TaskControl();
            if (thread_ == null)
            {
                // Builds a worker only when none exists.
                thread_ = new WorkingThread();
            }
            thread_.AddTask(new Task(control, workproc, update, oncomplete, state));
            return control;
        }

        /// <summary>
        /// 析构函数
        /// </summary>
        ~TransportStream()
        {
            // Runs on the finalizer thread and does the same work as an explicit Dispose.
            Dispose();
        }

        /// <summary>
        /// 清理上下文状态，方便对象复用
        /// </summary>
        /// <remarks>
        /// 对象的复用可以通过Pool实施,在清除上下文状态后原则上不应该再做频繁的TCP连接复用,初次使用还是复用,需要结合实际做测试才能决定
        /// </remarks>
        public void Cleanup()
        {
            // Returns at once and resets nothing, so an instance taken from Pool keeps its earlier
            // socket, streams, mode and worker.
            return;
        }

        /// <summary>
        /// 该方法在UI主线程中每次Update调用时执行
        /// </summary>
        public void Update()
        {
            // Completions and progress callbacks are delivered only through this call, so it has
            // to be made regularly, for example once per frame.
            if (thread_ != null)
            {
                thread_.Update();
            }
            if (tlsEnabled_)
            {
                UpdateTls();
            }
            else
            {
                UpdateRaw();
            }
        }

        /// <summary>
        /// 释放对象资源
        /// </summary>
        public void Dispose()
        {
            if (thread_ != null)
            {
                // Stops the worker first so no later queued task touches the stream about to be
                // disposed.
                thread_.Terminate();
            }
            if (tlsEnabled_)
            {
                DisposeTls();
            }
            else
            {
                DisposeRaw();
            }
        }
        /// <summary>
        /// 启动异步操作过程
        /// </summary>
        /// <param name="socket">用于连接远端的连接特柄</param>
        /// <param name="uri">http或https地址</param>
        public void Start(Socket socket, Uri uri)
        {
            // The socket must already be a connected stream socket; the NetworkStream constructors
            // in StartRaw and StartTls throw IOException otherwise.
            socket_ = socket;

            tlsEnabled_ = false;
            // Uri.Scheme is returned in lower case, so the comparisons are exact; for any other
            // scheme no stream is created and tlsEnabled_ stays false.
            if (uri.Scheme.Equals("http"))
            {
                StartRaw();
            }
            else if (uri.Scheme.Equals("https"))
            {
                tlsEnabled_ = true;
                certificateVerifyer_ = new CertificateVerifyer(uri.Host);
                StartTls();
            }
        }

        /// <summary>
        /// 原始请求数据写入
        /// </summary>
        /// <param name="data">数据内存块</param>
        /// <param name="offset">起始偏移</param>
        /// <param name="size">数据大小</param>
        /// <param name="success">成功回调过程</param>
        /// <param name="fail">失败回调过程</param>
        /// <param name="update">进度刷新回调过程</param>
        /// <param name="state">上下文状态</param>
        /// <returns>异步操作的控制器</returns>
        public TaskControl WriteAsync(byte[] data, int offset, int size, Callback success, Callback fail, Callback update, object state)
        {
            // MemoryStream wraps the array slice without copying, so data must stay unchanged
            // until the write completes; offset 10 and size 100 give a stream of length 100
            // starting at position 0.
            Stream stream = new MemoryStream(data, offset, size);

            return WriteAsync(stream, success, fail, update, state);
        }

        /// <summary>
        /// 请求数据写入
        /// </summary>
        /// <param name="stream">数据流</param>
        /// <param name="success">成功回调过程</param>
        /// <param name="fail">失败回调过程</param>
        /// <param name="update">进度刷新回调过程</param>
        /// <param name="state">上下文状态</param>
        /// <returns></returns>
        public TaskControl WriteAsync(Stream stream, Callback success, Callback fail, Callback update, object state)
        {
            if (tlsEnabled_)
            {
                return WriteAsyncTls(stream, success, fail, update, state);
            }
            else
            {
                return WriteAsyncRaw(stream, success, fail, update, state);
            }
        }

        /// <summary>
        /// 异步读取响应数据
        /// </summary>
        /// <param name="read">得到数据时表推过程</param>
        /// <param name="success">操作成功回调过程</param>
        /// <param name="fail">操作失败回调过程</param>
        /// <param name="update">操作进度刷新回调过程</param>
        /// <param name="state">异步操作上下文状态</param>
        /// <returns>异步操作的控制器</returns>
        public TaskControl ReadAsync(DataCallback read, Callback success, Callback fail, Callback update, object state)
        {
            if (tlsEnabled_)
            {
                return ReadAsyncTls(read, success, fail, update, state);
            }
            else
            {
                return ReadAsyncRaw(read, success, fail, update, state);
            }
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        /// <param name="success">成功回调过程</param>
        /// <param name="fail">失败回调过程</param>
        /// <param name="state">异步操作的上下文状态</param>
        /// <returns>异步操作的控制器</returns>
        public TaskControl CloseAsync(Callback success, Callback fail, object state)
        {
            if (tlsEnabled_)
            {
                return CloseAsyncTls(success, fail, state);
            }
            else
            {
                return CloseAsyncRaw(success, fail, state);
            }
        }

        /// <summary>
        /// 异步解析IP或域名
        /// </summary>
        /// <param name="ipOrHost">域名或IP地址</param>
        /// <param name="success">成功解析的回调过程</param>
        /// <param name="fail">解析失败的回调过程</param>
        /// <param name="state">异步操作的上下文状态</param>
        /// <returns>异步操作的控制器</returns>
        public TaskControl ResolveAsync(string ipOrHost, ResolveCallback success, Callback fail, object state)
        {
            // Resolution runs on the worker like every other operation, so it waits behind any
            // read or write already queued on this instance.
            return QueueTaskItem(ResolveFunction, ResolveUpdate, ResolveComplete,
                new ResolveState()
                {
                    State = state,
                    Success = success,
                    Fail = fail,
                    IpOrHost = ipOrHost,
                });
        }

        private void ResolveFunction(TaskControl control, object state)
        {
            ResolveState resolveState = state as ResolveState;
            // Catches a cancel made after the task left the queue but before this step began.
            if (control.Canceled)
            {
                resolveState.Error = "Canceled";
                resolveState.Failed = true;
                return;
            }
            string str = resolveState.IpOrHost;
            if (string.IsNullOrEmpty(str))
            {
                resolveState.Error = "Host name string must not be empty";
                resolveState.Failed = true;
                return;
            }
            str = str.Trim();
            IPAddress address = null;
            if (IPAddress.TryParse(str, out address))
            {
                // Only IPv4 literals are accepted; an IPv6 literal such as "::1" is reported as a
                // failure.
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    resolveState.Address = address;
                    return;
                }
                resolveState.Error = "This method will not currently resolve other than ipv4 addresses";
                resolveState.Failed = true;
            }
            else
            {
                try
                {
                    // The result is the first IPv4 address in the order DNS returns them; a host
                    // with only IPv6 addresses falls through to the failure below.
                    IPAddress[] addresses = Dns.GetHostAddresses(str);
                    if (addresses != null)
                    {
                        foreach (IPAddress cur in addresses)
                        {
                            if (cur.AddressFamily == AddressFamily.InterNetwork)
                            {
                                resolveState.Address = cur;
                                return;
                            }
                        }
                    }
                }
                catch (SocketException e)
                {
                    if (e.SocketErrorCode == SocketError.HostNotFound)
                    {
                    }
                }
                // Reached when no IPv4 address was found or a SocketException was thrown.
                resolveState.Error = "Failed to resolve host '" + str + "'";
                resolveState.Failed = true;
            }
        }

        private void ResolveUpdate(TaskControl control, object state)
        {
            if (control.Canceled)
            {
                return;
            }
        }

        private void ResolveComplete(TaskControl control, object state)
        {
            ResolveState resolveState = state as ResolveState;
            // Runs on the caller's thread through WorkingThread.Update and passes the caller's own
            // state object on, not ResolveState.
            if (resolveState.Failed)
            {
                if (resolveState.Fail != null)
                {
                    resolveState.Fail(control, resolveState.State);
                }
            }
            else
            {
                if (resolveState.Success != null)
                {
                    resolveState.Success(control, resolveState.State, resolveState.Address);
                }
            }
        }



        private void StartRaw()
        {
            // The raw path writes and reads this NetworkStream directly.
            socketStreamRaw_ = new NetworkStream(socket_);
        }

        private void UpdateRaw()
        {
            //empty
        }

        private void DisposeRaw()
        {
            if (socketStreamRaw_ != null)
            {
                socketStreamRaw_.Dispose();
            }
        }

        private TaskControl WriteAsyncRaw(Stream stream, Callback success, Callback fail, Callback update, object state)
        {
            RawWriteState request = new RawWriteState();
            request.Stream = stream;
            request.State = state;
            request.Success = success;
            request.Update = update;
            request.Fail = fail;
            return QueueTaskItem(RawWriteFunction, RawWriteUpdate, RawWriteComplete, request);
        }

        public void RawWriteFunction(TaskControl control, object state)
        {
            RawWriteState request = state as RawWriteState;
            try
            {
                // Copies in 64 KiB chunks; a 150000 byte stream is sent as writes of 65536, 65536
                // and 18928 bytes.
                byte[] data = new byte[65536];
                while (!control.Canceled)
                {
                    // Position and Length need a seekable stream; a stream that cannot seek throws
                    // NotSupportedException, which marks the write as failed.
                    if (request.Stream.Position == request.Stream.Length)
                    {
                        break;
                    }
                    int size = request.Stream.Read(data, 0, data.Length);
                    socketStreamRaw_.Write(data, 0, size);
                }
                // Progress goes straight from 0 to 1 with no values between, and it is also set to
                // 1 when the loop ends because of a cancel.
                control.Progress = 1;
            }
            catch (Exception ex)
            {
                // Failure is recorded both as text on the control and as the flag that makes
                // RawWriteComplete call Fail.
                control.Error = ex.Message + ex.StackTrace;
                request.Failed = true;
            }
        }

        public void RawWriteUpdate(TaskControl control, object state)
        {
            if (control.Canceled)
            {
                return;
            }
            RawWriteState request = state as RawWriteState;
            if (request.Update != null)
            {
                request.Update(control, request.State);
            }
        }

        public void RawWriteComplete(TaskControl control, object state)
        {
            // After a cancel, neither Success nor Fail is called.
            if (control.Canceled)
            {
                return;
            }
            RawWriteState request = state as RawWriteState;
            if (request.Failed)
            {
                if (request.Fail != null)
                {
                    request.Fail(control, request.State);
                }
            }
            else
            {
                if (request.Success != null)
                {
                    request.Success(control, request.State);
                }
            }
        }

        private TaskControl ReadAsyncRaw(DataCallback read, Callback success, Callback fail, Callback update, object state)
        {
            RawReadState request = new RawReadState();
            request.State = state;
            request.Read = read;
            request.Success = success;
            request.Fail = fail;
            request.Update = update;
            // With one worker per instance, tasks queued after this read do not start until the
            // read loop ends, through peer close, error or cancel.
            return QueueTaskItem(RawReadFunction, RawReadUpdate, RawReadComplete, request);
        }

        public void RawReadFunction(TaskControl control, object state)
        {
            if (control.Canceled)
            {
                return;
            }

            // Starts at 1 only to enter the loop; the loop ends when Read returns 0, which means
            // the peer closed its side.
            int size = 1;
            // Each chunk handed to the caller holds at most 16384 bytes.
            byte[] buf = new byte[16 * 1024];

            RawReadState request = state as RawReadState;
            try
            {
                while (size > 0)
                {
                    bool waiting = false;
                    // Polls every 10 ms until the caller's thread has consumed the previous chunk,
                    // so at most one chunk is ever pending.
                    while (true)
                    {
                        if (control.Canceled)
                        {
                            return;
                        }
                        lock (request.Lock)
                        {
                            waiting = request.Data != null;
                        }
                        if (waiting)
                        {
                            Thread.Sleep(10);
                            continue;
                        }
                        break;
                    }

                    // A blocking read; a cancel made while it waits is noticed only after it
                    // returns.
                    size = socketStreamRaw_.Read(buf, 0, buf.Length);
                    if (size > 0)
                    {
                        // Copied into an exact-size array so buf can be reused for the next read
                        // while the caller still holds the chunk.
                        byte[] data = new byte[size];
                        Array.Copy(buf, data, size);
                        lock (request.Lock)
                        {
                            request.Data = data;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                control.Error = ex.Message + ex.StackTrace;
                request.Failed = true;
            }
        }

        /// <summary>
        /// Called from each WorkingThread.Update while the read is the current task, so at most one
        /// chunk is delivered per Update.
        /// </summary>
        public void RawReadUpdate(TaskControl control, object state)
        {
            if (control.Canceled)
            {
                return;
            }
            RawReadState request = state as RawReadState;
            byte[] data = null;
            lock (request.Lock)
            {
                data = request.Data;
            }
            if (data != null)
            {
                try
                {
                    if (request.Read != null)
                    {
                        // The Read callback gets the chunk first; the progress callback is skipped
                        // if the Read callback canceled the operation.
                        request.Read(control, request.State, data);
                    }
                    if (!control.Canceled)
                    {
                        if (request.Update != null)
                        {
                            request.Update(control, request.State);
                        }
                    }
                }
                catch (Exception ex)
                {
                    control.Error = ex.Message + ex.StackTrace;
                    request.Failed = true;
                }
            }
            // Cleared after the callbacks, even if they threw, which lets the worker go on to read
            // the next chunk.
            if (data != null)
            {
                lock (request.Lock)
                {
                    request.Data = null;
                }
            }
        }

        public void RawReadComplete(TaskControl control, object state)
        {
            if (control.Canceled)
            {
                return;
            }
            // Delivers any chunk still pending before reporting the result.
            RawReadUpdate(control, state);
            RawReadState request = state as RawReadState;
            if (request.Failed)
            {
                if (request.Fail != null)
                {
                    request.Fail(control, request.State);
                }
            }
            else
            {
                if (request.Success != null)
                {
                    request.Success(control, request.State);
                }
            }
        }

        private TaskControl CloseAsyncRaw(Callback success, Callback fail, object state)
        {
            RawCloseState request = new RawCloseState();
            request.State = state;
            request.Success = success;
            request.Fail = fail;
            return QueueTaskItem(RawCloseFunction, RawCloseUpdate, RawCloseComplete, request);
        }

        public void RawCloseFunction(TaskControl control, object state)
        {
            if (control.Canceled)
            {
                return;
            }
            // Closing the NetworkStream also closes the underlying socket, since this stream was
            // created from socket_.
            socketStreamRaw_.Close();
        }

        public void RawCloseUpdate(TaskControl control, object state)
        {
            if (control.Canceled)
            {
                return;
            }
        }

        public void RawCloseComplete(TaskControl control, object state)
        {
            RawCloseState request = state as RawCloseState;
            if (request.Failed)
            {
                if (request.Fail != null)
                {
                    request.Fail(control, request.State);
                }
            }
            else
            {
                if (request.Success != null)
                {
                    request.Success(control, request.State);
                }
            }
        }





        private void StartTls()
        {
            // Each Start on the https path sets up a new handshake on the next TLS operation.
            handshake_ = true;
            socketStreamTls_ = new NetworkStream(socket_);
            // The handler wraps the network stream; no bytes are exchanged until Connect in
            // HandshakeIfNeed.
            protocolHandler_ = new Org.BouncyCastle.Crypto.Tls.TlsProtocolHandler(socketStreamTls_);
        }

        private void HandshakeIfNeed()
        {
            if (handshake_)
            {
                // Cleared before Connect, so a handshake that throws is not tried again by later
                // operations.
                handshake_ = false;
                // Performs the handshake on the worker thread, using the verifier created in Start
                // to check the server certificate.
                protocolHandler_.Connect(certificateVerifyer_);
            }
        }

        private void UpdateTls()
        {
            //empty
        }

        private void DisposeTls()
        {
            socketStreamTls_.Dispose();
        }

        private TaskControl WriteAsyncTls(Stream stream, Callback success, Callback fail, Callback update, object state)
        {
            TlsWriteState request = new TlsWriteState();
            request.Stream = stream;
            request.State = state;
            request.Success = success;
            request.Update = update;
            request.Fail = fail;
            return QueueTaskItem(TlsWriteFunction, TlsWriteUpdate, TlsWriteComplete, request);
        }

        public void TlsWriteFunction(TaskControl control, object state)
        {
            TlsWriteState request = state as TlsWriteState;
            try
            {
                // Inside the try, so a failed handshake or certificate check marks this write as
                // failed.
                HandshakeIfNeed();
                byte[] data = new byte[65536];
                while (!control.Canceled)
                {
                    if (request.Stream.Position == request.Stream.Length)
                    {
                        break;
                    }
                    int size = request.Stream.Read(data, 0, data.Length);
                    // Plaintext written here is encrypted by the handler before it reaches the
                    // socket.
                    protocolHandler_.Stream.Write(data, 0, size);
                }
                control.Progress = 1;
            }
            catch (Exception)
            {
                // Only the flag is set; Control.Error stays unchanged on this path.
                request.Failed = true;
            }
        }

        public void TlsWriteUpdate(TaskControl control, object state)
        {
            if (control.Canceled)
            {
                return;
            }
            TlsWriteState request = state as TlsWriteState;
            if (request.Update != null)
            {
                request.Update(control, request.State);
            }
        }

        public void TlsWriteComplete(TaskControl control, object state)
        {
            if (control.Canceled)
            {
                return;
            }
            TlsWriteState request = state as TlsWriteState;
            if (request.Failed)
            {
                if (request.Fail != null)
                {
                    request.Fail(control, request.State);
                }
            }
            else
            {
                if (request.Success != null)
                {
                    request.Success(control, request.State);
                }
            }
        }

        private TaskControl ReadAsyncTls(DataCallback read, Callback success, Callback fail, Callback update, object state)
        {
            TlsReadState request = new TlsReadState();
            request.State = state;
            request.Read = read;
            request.Success = success;
            request.Fail = fail;
            request.Update = update;
            return QueueTaskItem(TlsReadFunction, TlsReadUpdate, TlsReadComplete, request);
        }

        public void TlsReadFunction(TaskControl control, object state)
        {
            if (control.Canceled)
            {
                return;
            }

            int size = 1;
            byte[] buf = new byte[16 * 1024];

            TlsReadState request = state as TlsReadState;
            try
            {
                // A read can be the first TLS operation, so it may also perform the handshake.
                HandshakeIfNeed();
                while (size > 0)
                {
                    bool waiting = false;
                    while (true)
                    {
                        if (control.Canceled)
                        {
                            return;
                        }
                        lock (request.Lock)
                        {
                            waiting = request.Data != null;
                        }
                        if (waiting)
                        {
                            Thread.Sleep(10);
                            continue;
                        }
                        break;
                    }

                    // Returns decrypted bytes; 0 ends the loop just as in the raw path.
                    size = protocolHandler_.Stream.Read(buf, 0, buf.Length);
                    if (size > 0)
                    {
                        byte[] data = new byte[size];
                        Array.Copy(buf, data, size);
                        lock (request.Lock)
                        {
                            request.Data = data;
                        }
                    }
                }
            }
            catch (Exception)
            {
                request.Failed = true;
            }
        }

        public void TlsReadUpdate(TaskControl control, object state)
        {
            if (control.Canceled)
            {
                return;
            }
            TlsReadState request = state as TlsReadState;
            byte[] data = null;
            lock (request.Lock)
            {
                data = request.Data;
            }
            if (data != null)
            {
                // Exceptions from the callbacks are caught and discarded here without setting
                // Failed, so the operation can still end in Success.
                try
                {
                    if (request.Read != null)
                    {
                        request.Read(control, request.State, data);
                    }
                    if (!control.Canceled)
                    {
                        if (request.Update != null)
                        {
                            request.Update(control, request.State);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            if (data != null)
            {
                lock (request.Lock)
                {
                    request.Data = null;
                }
            }
        }

        public void TlsReadComplete(TaskControl control, object state)
        {
            if (control.Canceled)
            {
                return;
            }
            // Delivers any chunk still pending before reporting the result.
            TlsReadUpdate(control, state);
            TlsReadState request = state as TlsReadState;
            if (request.Failed)
            {
                if (request.Fail != null)
                {
                    request.Fail(control, request.State);
                }
            }
            else
            {
                if (request.Success != null)
                {
                    request.Success(control, request.State);
                }
            }
        }

        private TaskControl CloseAsyncTls(Callback success, Callback fail, object state)
        {
            TlsCloseState request = new TlsCloseState();
            request.State = state;
            request.Success = success;
            request.Fail = fail;
            return QueueTaskItem(TlsCloseFunction, TlsCloseUpdate, TlsCloseComplete, request);
        }

        public void TlsCloseFunction(TaskControl control, object state)
        {
            if (control.Canceled)
            {
                return;
            }
            TlsCloseState request = state as TlsCloseState;
            try
            {
                // A close as the first TLS operation still performs the handshake before closing.
                HandshakeIfNeed();

                // Checked again because the handshake can take a while and the caller may cancel
                // during it.
                if (control.Canceled)
                {
                    return;
                }

                protocolHandler_.Close();
            }
            catch (Exception)
            {
                request.Failed = true;
            }
        }

        public void TlsCloseUpdate(TaskControl control, object state)
        {
            if (control.Canceled)
            {
                return;
            }
        }

        public void TlsCloseComplete(TaskControl control, object state)
        {
            if (control.Canceled)
            {
                return;
            }
            TlsCloseUpdate(control, state);
            TlsCloseState request = state as TlsCloseState;
            if (request.Failed)
            {
                if (request.Fail != null)
                {
                    request.Fail(control, request.State);
                }
            }
            else
            {
                if (request.Success != null)
                {
                    request.Success(control, request.State);
                }
            }
        }

        /// <summary>
        /// 传输流对象池
        /// </summary>
        public static class Pool
        {
            /// <summary>
            /// Shared by all threads; every access locks the queue itself.
            /// </summary>
            private static Queue<TransportStream> pool_;

            static Pool()
            {
                pool_ = new Queue<TransportStream>();
            }

            /// <summary>
            /// 从池中获得对象
            /// </summary>
            /// <returns>池中获得的传输流对象</returns>
            public static TransportStream Get()
            {
                TransportStream result = null;
                lock (pool_)
                {
                    if (pool_.Count == 0)
                    {
                        // An empty pool makes a new instance, which starts its own worker thread.
                        pool_.Enqueue(new TransportStream());
                    }
                    result = pool_.Dequeue();
                }
                // Runs outside the lock; Cleanup resets nothing, so the instance keeps its earlier
                // state.
                result.Cleanup();
                return result;
            }

            /// <summary>
            /// 归还对象到池中
            /// </summary>
            /// <param name="stream">池中获得的传输流对象</param>
            public static void Return(TransportStream stream)
            {
                lock (pool_)
                {
                    // Nothing is checked here, so the same instance returned twice sits in the
                    // queue twice and can be handed to two callers.
                    pool_.Enqueue(stream);
                }
            }
        }

    }
}
