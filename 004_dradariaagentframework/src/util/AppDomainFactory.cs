using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Security.Policy;
using System.Threading;

namespace dradaria.agent.framework.util
{
	/// <summary>
	/// This class is in charge of creating new AppDomains and injecting classes that can execute methods within them.
	/// </summary>
	public class AppDomainFactory
	{
		/// <summary>
		/// Class to be used as a base for cross-AppDomain injection
		/// </summary>
		public abstract class MethodExecution : MarshalByRefObject
		{
			/// <summary>
			/// A null lease never expires, so the proxy in the calling domain stays usable however
			/// long it sits idle.
			/// </summary>
			public override object InitializeLifetimeService() {
				return null;
			}

			private Type[] GetArgumentTypes(object[] arguments) {
				var types = new System.Collections.Generic.List<Type> ();
				foreach (var argument in arguments) {
					// Every argument must be non-null, because a null element has no type to read
					// and fails here.
					types.Add (argument.GetType ());
				}
				return types.ToArray ();
			}

			/// <summary>
			/// Execute a method in the cross-AppDomain injected class
			/// </summary>
			public T Execute<T>(string methodName, params object[] arguments) {
				var methodArgumentTypes = GetArgumentTypes (arguments);
				// Overloads are chosen from the arguments' runtime types, and only public methods
				// are found.
				var method = this.GetType ().GetMethod (methodName, methodArgumentTypes);
				if (method == null) {
					throw new ArgumentException ("Method not found", "methodName");
				}
				// Exceptions from the target method arrive wrapped in TargetInvocationException.
				return (T)method.Invoke (this, arguments);
			}

			public void Execute(string methodName, params object[] arguments) {
				var methodArgumentTypes = GetArgumentTypes (arguments);
				var method = this.GetType ().GetMethod (methodName, methodArgumentTypes);
				if (method == null) {
					throw new ArgumentException ("Method not found", "methodName");
				}
				method.Invoke (this, arguments);
			}
		}

		private class AppDomainHandle : IAppDomainHandle
		{
			private MethodExecution methodExecution;
			private string appDomainName;
			private bool unloaded = false;
			public string AppDomainName { get { return appDomainName; } }

			public bool IsUnloaded() {
				return unloaded;
			}

			public AppDomainHandle(string appDomainName, MethodExecution methodExecution)
			{
				this.appDomainName = appDomainName;
				this.methodExecution = methodExecution;
			}

			/// <summary>
			/// Finalizer.
			/// </summary>
			~AppDomainHandle()
			{
				Unload();
			}

			public void Unload() {
				if (unloaded)
				{
					// ignore
					return;
				}

				AppDomainFactory.UnloadDomainNonBlocking(appDomainName);
				unloaded = true;
			}

			public bool Unload(int timeoutMs)
			{
				if(unloaded)
				{
					// ignore
					return true;
				}

				// A timed-out unload leaves unloaded false, so a later Unload can try again.
				unloaded = AppDomainFactory.UnloadDomain(appDomainName, timeoutMs);
				return unloaded;
			}

			public T Execute<T>(string methodName, params object[] arguments) {
				if (unloaded)
				{
					throw new AppDomainUnloadedException("AppDomain is unloaded");
				}
				return methodExecution.Execute<T>(methodName, arguments);
			}

			public void Execute(string methodName, params object[] arguments) {
				if (unloaded)
				{
					throw new AppDomainUnloadedException("AppDomain is unloaded");
				}
				methodExecution.Execute(methodName, arguments);
			}
		}

		public interface IAppDomainHandle
		{
			bool IsUnloaded();
			void Unload();
			bool Unload(int timeoutMs);
			T Execute<T>(string methodName, params object[] arguments);
			void Execute(string methodName, params object[] arguments);
		}

		/// <summary>
		/// Maps a domain name to its AppDomain; all access happens under lockObject.
		/// </summary>
		private static Hashtable appDomains = new Hashtable(); /* key: AppDomainName / value: AppDomain */
		private static object lockObject = new object();

		private AppDomainFactory() { }

		private const string BASE_APP_DOMAIN_NAME = "AppDomain";
		/// <summary>
		/// Created on the first load; its finalizer unloads every domain still registered.
		/// </summary>
		private static AppDomainFactory instance = null;

		/// <summary>
		/// Finalizer.
		/// </summary>
		~AppDomainFactory()
		{
			// Monitor locks are reentrant, so the nested lock in UnloadDomainNonBlocking does not
			// deadlock.
			lock(lockObject)
			{
				int index = 0;
				// Names are copied first because unloading removes entries, and changing a
				// Hashtable while enumerating it throws.
				var appDomainNames = new string[appDomains.Count];
				foreach (string name in appDomains.Keys)
				{
					appDomainNames[index] = name;
					index++;
				}
				for(index = 0; index < appDomainNames.Length; index++)
				{
					UnloadDomainNonBlocking(appDomainNames[index]);
				}
				instance = null;
			}
		}

		/// <summary>
		/// Generate a new AppDomain name based on BASE_APP_DOMAIN_NAME and available incremental numbers
		/// </summary>
		private static string GetNewAppDomainName() {
			string newName;
			int i = 0;
			do
			{
				// Takes the lowest free number from 1: with AppDomain1 and AppDomain3 registered
				// it returns AppDomain2.
				++i;
				newName = BASE_APP_DOMAIN_NAME + i.ToString();
			} while (appDomains.ContainsKey(newName));
			return newName;
		}

		/// <summary>
		/// This method allows to create a new AppDomain and inject a desired class within it.
		/// 
		/// A new AppDomain is created based on a BASE_APP_DOMAIN_NAME and an incremental number if an AppDomain with
		/// the same name already exists.
		/// 
		/// IMPORTANT: Once you are no longer using the returned AppDomainHandle, you should call handle.Unload()
		/// to make sure that the new AppDomain properly disappear from the system (undesired side effect)
		/// </summary>
		public static IAppDomainHandle LoadInNewDomain(string assemblyPath, string className)
		{
			if (string.IsNullOrEmpty(assemblyPath))
			{
				throw new ArgumentException("Invalid argument", "assemblyPath");
			}
			else if (!File.Exists(assemblyPath))
			{
				throw new FileNotFoundException("Unable to find assembly", assemblyPath);
			}
			else if (string.IsNullOrEmpty(className))
			{
				throw new ArgumentException("Invalid argument", "className");
			}

			AppDomainHandle handle = null;

			lock (lockObject)
			{
				if (instance == null)
				{
					instance = new AppDomainFactory();
				}

				string appDomainName = GetNewAppDomainName();

				AppDomainSetup setup = new AppDomainSetup();
				// The new domain resolves the assembly's dependencies from the assembly's own
				// folder.
				setup.ApplicationBase = Path.GetDirectoryName(assemblyPath);

				Evidence evidence = AppDomain.CurrentDomain.Evidence;
				Evidence ev = new Evidence(evidence);

				AppDomain newDomain = AppDomain.CreateDomain (appDomainName, ev, setup);
				// className must name a MethodExecution subclass, otherwise the cast throws.
				var methodAccess = (MethodExecution)newDomain.CreateInstanceFromAndUnwrap (assemblyPath, className);

				handle = new AppDomainHandle (appDomainName, methodAccess);
				appDomains.Add (appDomainName, newDomain);
			}

			return handle;
		}

		/// <summary>
		/// Unloads the AppDomain and removes it from the list, ignoring any error raised by the unload.
		/// </summary>
		private static void UnloadDomainNonBlocking(string appDomainName)
		{
			lock(lockObject)
			{
				if (appDomains.ContainsKey(appDomainName))
				{
					AppDomain appDomain = (AppDomain)appDomains[appDomainName];
					try
					{
						AppDomain.Unload(appDomain);
					}
					catch(Exception){
					}
					// The entry is removed even when Unload threw, which frees the name for reuse.
					appDomains.Remove(appDomainName);
				}
			}
		}

		/// <summary>
		/// This method is relatively dirty and should never be necessary.
		/// As a last resource, it is used to prevent dangling AppDomains that wont unload because of a
		/// call lock within that AppDomain.
		/// It kind of wraps the AppDomain unload call within a thread. Because the flaw of AppDomains
		/// therad calllocks, the unloading thread will wait for that conflict (deadlock) return with
		/// a false flag. In that case, the thread will be aborted.
		/// </summary>
		private static bool UnloadDomain(string appDomainName, int timeoutMs)
		{
			bool success = false;

			lock(lockObject)
			{
				if (appDomains.ContainsKey(appDomainName))
				{
					AppDomain appDomain = (AppDomain)appDomains[appDomainName];

					Exception otherException = null;
					// Unloading runs on a worker thread so the caller stops waiting after
					// timeoutMs.
					Thread thread = new Thread(() => {
						try
						{
							AppDomain.Unload(appDomain);
						}
						catch(ThreadAbortException){}
						catch(Exception ex)
						{
							otherException = ex;
						}
					});

					thread.Start();

					// On timeout the domain stays registered and its name is not reused.
					success = thread.Join(timeoutMs);
					if (otherException != null)
					{
						// The unload error reaches the caller while the entry stays registered.
						throw otherException;
					}

					if (success)
					{
						appDomains.Remove(appDomainName);
					}
					else
					{
						try
						{
							// The worker catches its own ThreadAbortException.
							thread.Abort();
						}
						catch{}
					}
				}
			}

			if (success)
			{
				// Collected after lockObject is released, because pending finalizers may need that lock.
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}

			return success;
		}
	}
}
