/*
 * Wraps a ResourceManager that looks up resources under the base name SpecialResults.Resource,
 * held by a sealed disposable class with a static instance field.
 */
using System;
using System.Reflection;
using System.Resources;

namespace SpecialResults
{
	public sealed class Manager : IDisposable
	{
		internal static Manager m_instance;

		internal ResourceManager m_resourceManager;

		internal Manager()
		{
			// GetExecutingAssembly returns the assembly containing this code, so moving the class
			// to another assembly changes where the resources are looked up.
			this.m_resourceManager = new ResourceManager("SpecialResults.Resource", Assembly.GetExecutingAssembly());
		}

		void ReleaseManaged()
		{
		}

		void ReleaseUnmanaged()
		{
		}

		void Dispose(bool disposing)
		{
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
