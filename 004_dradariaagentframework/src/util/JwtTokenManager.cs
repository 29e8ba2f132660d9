/*
 * Lazily creates one manager that hands out a bearer token per proxy type and checks it against
 * its expiry at most once per UTC day. GetJwtToken reads the current token from ServerConfig,
 * falling back to the encrypted ProgramData copy, and decodes it. It then keeps, renews or
 * reissues the token and mirrors the result to ProgramData. Every token obtained from the server
 * goes through ConfirmAndSaveToken, so it is confirmed with the server before it is stored. Locks,
 * validation dates and renewal flags are all keyed by proxy type, so one type's network calls
 * never block another's.
 */
using dradaria.agent.framework.rpc;
using System;
using System.Collections.Concurrent;

namespace dradaria.agent.framework.util
{
    public class JwtTokenManager
    {
        private static readonly Lazy<JwtTokenManager> _instance =
            new Lazy<JwtTokenManager>(() => new JwtTokenManager());
        public static JwtTokenManager Instance => _instance.Value;

        private static AgentLog Logger = new AgentLog(log4net.LogManager.GetLogger(typeof(JwtTokenManager)));

        //——只锁当前 ProxyType 避免互相阻塞
        private readonly ConcurrentDictionary<ServerProxyType, object> _locks = new ConcurrentDictionary<ServerProxyType, object>();
        /// <summary>
        /// Holds the UTC date, at midnight, of the last completed check. ReadToken removes the
        /// entry when the status marks the token invalid, which forces a full check on the next
        /// call.
        /// </summary>
        private readonly ConcurrentDictionary<ServerProxyType, DateTime> _lastValidationDate = new ConcurrentDictionary<ServerProxyType, DateTime>();
        /// <summary>
        /// Set only inside RenewToken while the per-type lock is held.
        /// </summary>
        private readonly ConcurrentDictionary<ServerProxyType, bool> _isRenewing = new ConcurrentDictionary<ServerProxyType, bool>();

        /// <summary>
        /// Owned by this singleton and used both to persist tokens and to recover them.
        /// </summary>
        private readonly JwtClientConfig _jwtClientConfig = new JwtClientConfig();

        private JwtTokenManager() { }

        public string GetJwtToken(ServerProxyType proxyType)
        {
            // GetOrAdd returns the same lock object for a given type on every call.
            var locker = _locks.GetOrAdd(proxyType, _ => new object());

            lock (locker)
            {
                string token = ReadToken(proxyType);

                // 判断是否正在续期
                if (_isRenewing.TryGetValue(proxyType, out bool isRenewing))
                {
                    // Monitor locks are re-entrant, so this flag can only read true for a call on
                    // the same thread during renewal. That call gets the current token instead of
                    // starting a second renewal.
                    if (isRenewing) return token;
                }
                // 判断今天是否已校验过
                if (_lastValidationDate.TryGetValue(proxyType, out DateTime lastValidationDate))
                {
                    // A token already checked today is returned as is, even if it expires before
                    // tomorrow.
                    if (lastValidationDate == DateTime.UtcNow.Date) return token;
                }

                JwtDecoder jwt;
                string tokenId;
                DateTime validTo;
                // A token that cannot be decoded, including the empty string ReadToken returns for
                // an invalid status, is replaced by a new one. If IssueToken throws, the exception
                // escapes and no validation date is recorded.
                try
                {
                    jwt = LoadToken(token);
                    tokenId = jwt.Id;
                    validTo = jwt.ValidTo;
                }
                catch (Exception ex)
                {
                    if (Logger.IsErrorEnabled)
                        Logger.Error(string.Format("GetJwtToken({0}) Error", proxyType), ex);
                    token = IssueToken(proxyType);
                    _lastValidationDate[proxyType] = DateTime.UtcNow.Date;
                    return token;
                }

                var now = DateTime.UtcNow;
                if (validTo <= now)
                {
                    if (Logger.IsErrorEnabled)
                        Logger.ErrorFormat("Token id {0} for proxy type {1} has expired, reissue...", tokenId, proxyType);
                    token = IssueToken(proxyType);
                }
                else if ((validTo - now).TotalDays <= ServerConfig.Instance.ExpirationThreshold)
                {
                    if (Logger.IsWarnEnabled)
                        Logger.WarnFormat("Token id {0} for proxy type {1} will expire soon, trying renew...", tokenId, proxyType);
                    token = RenewToken(proxyType);
                }
                // Recorded even when renewal fell back to the old token, so a failed renewal is
                // not retried until the next UTC day.
                _lastValidationDate[proxyType] = DateTime.UtcNow.Date;

                // The result is decoded again to log its id. An undecodable token, such as an
                // empty one from a failed renewal, throws ArgumentException out of this method.
                jwt = LoadToken(token);
                var newTokenId = jwt.Id;
                if (Logger.IsInfoEnabled)
                    Logger.InfoFormat("Token with jwtId {0} for proxy type {1} loaded and verified.", newTokenId, proxyType);

                // 拿到的 token 内容如果与 ProgramData 中不一致，则同步刷新
                _jwtClientConfig.UpdateIfRequired(proxyType, token);

                return token;
            }
        }

        private string IssueToken(ServerProxyType proxyType)
        {
            if (Logger.IsInfoEnabled)
                Logger.InfoFormat("IssueToken for proxy type {0}", proxyType);

            try
            {
                var token = ServerProxy.Instance.IssueToken(proxyType);
                ConfirmAndSaveToken(proxyType, token);
                return token;
            }
            catch (Exception ex)
            {
                Logger.Fatal(string.Format("IssueToken({0}) Error.", proxyType), ex);
                // Rethrown so GetJwtToken does not return or cache a token it could not obtain.
                throw;
            }
        }

        private string RenewToken(ServerProxyType proxyType)
        {
            if (Logger.IsInfoEnabled)
                Logger.InfoFormat("RenewToken for proxy type {0}", proxyType);

            _isRenewing[proxyType] = true;
            try
            {
                try
                {
                    var token = ServerProxy.Instance.RenewToken(proxyType);
                    ConfirmAndSaveToken(proxyType, token);
                    return token;
                }
                catch (Exception ex)
                {
                    // 可能已经由其他线程刷新，直接重读
                    var token = ReadToken(proxyType);
                    if (Logger.IsErrorEnabled)
                        Logger.Error(string.Format("RenewToken({0}) Error.", proxyType), ex);
                    return token;
                }
            }
            finally
            {
                // Cleared in finally so that an exception cannot leave the type marked as
                // renewing.
                _isRenewing[proxyType] = false;
            }
        }

        /// <summary>
        /// Order matters: the token must be non-empty, decode to a non-empty id and be confirmed by
        /// the server before anything is stored. Any failed step throws and leaves both stores
        /// unchanged.
        /// </summary>
        private void ConfirmAndSaveToken(ServerProxyType proxyType, string token)
        {
            if (string.IsNullOrEmpty(token))
                throw new ArgumentException("JWT token is empty.");

            var tokenId = LoadToken(token).Id;
            if (string.IsNullOrEmpty(tokenId))
                throw new Exception("JWT token has empty id.");

            if (!ServerProxy.Instance.ConfirmTokenReceipt(tokenId))
                throw new Exception("Can't confirm JWT token receipt.");

            WriteToken(proxyType, token);
            // Written without overwrite, so the tokens saved for other proxy types are kept.
            _jwtClientConfig.WriteTokenToProgramData(proxyType, token);    //持久化
            if (Logger.IsInfoEnabled)
                Logger.InfoFormat("New token with jwtId {0} for proxy type {1} confirmed and saved.", tokenId, proxyType);
        }

        private JwtDecoder LoadToken(string token)
        {
            var jwt = JwtDecoder.ReadToken(token);
            if (jwt == null)
                throw new ArgumentException("Invalid JWT token.");
            return jwt;
        }

        private string ReadToken(ServerProxyType proxyType)
        {
            string token;

            switch (proxyType)
            {
                case ServerProxyType.AssestDisco:
                    // An invalid-token status makes this return empty and clears the day's check,
                    // so GetJwtToken fails to decode and issues a fresh token.
                    if (StatusMachine.Instance.Status2 == AgentStatus2.InvalidAssetBearerToken)
                    {
                        _lastValidationDate.TryRemove(proxyType, out _);
                        return string.Empty;
                    }
                    token = ServerConfig.Instance.AssetDiscoAuth;
                    break;
                case ServerProxyType.InterfaceDisco:
                    if (StatusMachine.Instance.Status2 == AgentStatus2.InvalidInterfaceBearerToken)
                    {
                        _lastValidationDate.TryRemove(proxyType, out _);
                        return string.Empty;
                    }
                    token = ServerConfig.Instance.InterDiscoAuth;
                    break;
                case ServerProxyType.ScanTask:
                    if (StatusMachine.Instance.Status == AgentStatus.InvalidBearerToken)
                    {
                        _lastValidationDate.TryRemove(proxyType, out _);
                        return string.Empty;
                    }
                    token = ServerConfig.Instance.AgentAuth;
                    break;
                default:
                    return string.Empty;
            }

            //  Serverconfig 为空时尝试从 ProgramData 文件中恢复
            if (string.IsNullOrEmpty(token) || token.Equals("0", StringComparison.OrdinalIgnoreCase))
            {
                var savedToken = _jwtClientConfig.ReadTokenFromProgramData(proxyType);
                if (!string.IsNullOrEmpty(savedToken) && !savedToken.Equals("0", StringComparison.OrdinalIgnoreCase))
                {
                    // The recovered token is copied back into ServerConfig and saved there, so
                    // later reads no longer need the file.
                    WriteToken(proxyType, savedToken);
                    Logger.InfoFormat("Recovered token for proxy type {0} from ProgramData and updated ServerConfig.", proxyType);
                    return savedToken;
                }
            }
            return token;
        }

        /// <summary>
        /// Stores the token in the ServerConfig field for its type, resets that type's
        /// invalid-token status to Normal, and saves the config. An unknown type returns before the
        /// save.
        /// </summary>
        private void WriteToken(ServerProxyType proxyType, string token)
        {
            switch (proxyType)
            {
                case ServerProxyType.AssestDisco:
                    ServerConfig.Instance.AssetDiscoAuth = token;
                    if (StatusMachine.Instance.Status2 == AgentStatus2.InvalidAssetBearerToken)
                    {
                        StatusMachine.Instance.Status2 = AgentStatus2.Normal;
                    }
                    break;
                case ServerProxyType.InterfaceDisco:
                    ServerConfig.Instance.InterDiscoAuth = token;
                    if (StatusMachine.Instance.Status2 == AgentStatus2.InvalidInterfaceBearerToken)
                    {
                        StatusMachine.Instance.Status2 = AgentStatus2.Normal;
                    }
                    break;
                case ServerProxyType.ScanTask:
                    ServerConfig.Instance.AgentAuth = token;
                    if (StatusMachine.Instance.Status == AgentStatus.InvalidBearerToken)
                    {
                        StatusMachine.Instance.Status = AgentStatus.Normal;
                    }
                    break;
                default:
                    return;
            }
            ServerConfig.Instance.Save();
        }
    }
}
