/*
 * Turns an exception's stack trace into a list of frame records, then into an ArrayList of
 * serialized frames.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Reflection;

class SentryStacktrace
{
	public List<ExceptionFrame> Frames = null;
	
	public SentryStacktrace(Exception e)
	{
		var trace = new StackTrace(e, true);
		// A null frame array is treated as empty. Frames are reversed so the outermost call comes
		// first and the throwing frame last.
		Frames = (trace.GetFrames() ?? new StackFrame[0])
			.Reverse()
			.Select(frame => {
				int line = frame.GetFileLineNumber();
				// When the frame carries no file line, the line number is 0, so the IL offset is
				// reported in its place.
				if(line == 0)
					line = frame.GetILOffset();
				var method = frame.GetMethod();
				
				return new ExceptionFrame() {
					Filename = frame.GetFileName(),
					Module = method.DeclaringType != null ? method.DeclaringType.FullName : null,                    
					Function = method.Name,
					Source = method.ToString(),
					LineNumber = line,
					ColumnNumber = frame.GetFileColumnNumber()
				};
			})
			.ToList();
	}
	
	public System.Collections.ArrayList Serialize()
	{
		var result = new System.Collections.ArrayList();
		
		for (int i = 0; i < Frames.Count; ++i)
		{
			result.Add(Frames[i].Serialize());
		}
		
		return result;
	}
}
