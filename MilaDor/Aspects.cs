/*
 * Method-boundary aspects that are woven into the methods they annotate. Two of them swallow
 * exceptions: they log the exception and make the method return with a null result, and one also
 * shows an error alert. A third logs method entry and exit at INFO level. A static handler only
 * logs the exceptions passed to it, under a fixed tag.
 */
using MethodBoundaryAspect.Fody.Attributes;
using MilaDor.Services;
using System;
using System.Diagnostics;

namespace MilaDor

{
	[DebuggerStepThrough]
	public class HandleExceptionsAttribute : OnMethodBoundaryAspect
	{
		public override void OnException(MethodExecutionArgs args)
		{
			Logger.Error(args.Method.Name?.ToUpper(), args.Exception);
			// Setting Return with a null ReturnValue stops the exception from propagating, so
			// callers see the method return normally.
			args.FlowBehavior = FlowBehavior.Return;
			args.ReturnValue = null;
		}
	}

	[DebuggerStepThrough]
	public class HandleExceptionsAlertAttribute : OnMethodBoundaryAspect
	{
		bool _isDebugOnly;
		public bool IsDebugMode
		{
			get { return false; }
		}

		public HandleExceptionsAlertAttribute() { }

		public HandleExceptionsAlertAttribute(bool isDebugOnly)
		{
			this._isDebugOnly = isDebugOnly;
		}

		public override void OnException(MethodExecutionArgs args)
		{
			Logger.Error(args.Method?.Name?.ToUpper(), args.Exception);
			args.FlowBehavior = FlowBehavior.Return;
			args.ReturnValue = null;

			// IsDebugMode returns false, so an attribute built with isDebugOnly true only logs and
			// never alerts. The parameterless form always alerts after logging.
			if ((_isDebugOnly && !IsDebugMode))
				return;

			App.Error("Error in " + args.Method?.Name + ": " + args.Exception.Message, "Oops!");
		}
	}

	public static class AsyncErrorHandler
	{
		public static void HandleException(Exception exception)
		{
			Logger.Error("AsyncErrorHandler", exception);
		}
	}

	public class LogCallAttribute : OnMethodBoundaryAspect
	{
		// Method executed before the body of methods to which this aspect is applied
		public override void OnEntry(MethodExecutionArgs args)
		{
			Logger.Log($"Enter {args.Method.Name}", level: "INFO");
		}

		// Method executed after the body of methods to which this aspect is applied
		public override void OnExit(MethodExecutionArgs args)
		{
			Logger.Log($"Exit {args.Method.Name}", level: "INFO");
		}
	}
}
