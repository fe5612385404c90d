/*
 * Supplies an IDataQuery that carries nothing but a name. The constructor stores the given string
 * in Name. Every other property getter and Run throw NotSupportedException, so code holding one of
 * these can only read its name and fails at the first access to anything else.
 */
using System;
using System.Collections.Generic;

using Sage.Data.Exchange;
using Sage.Data.Exchange.Model;

namespace Sage.OverDrive.SharePoint {
  class NullDataQuery : IDataQuery {
    public NullDataQuery(string name) {
      Name = name;
    }

    /// <summary>
    /// The data sync app service that owns this query.
    /// </summary>
    public IDataSyncAppService Adapter {
      // Every member from here on throws rather than returning a default. A caller reaching them
      // gets NotSupportedException instead of a null or empty value it might quietly go on using.
      get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// The name of the query.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// The description of the query.
    /// </summary>
    public string Description {
      get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// If true, the query is un-discoverable.
    /// </summary>
    public bool Hidden {
      get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Formatter string used to customize this query.
    /// </summary>
    public string Formatter {
      get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// The data query formatting schema.
    /// </summary>
    public DataFormatting Formatting {
      get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Capabilities of the query
    /// </summary>
    public DataQueryCapabilities Capabilities {
      get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Indicates that the query can only be used as a sub-query to other queries.
    /// </summary>
    public bool IsSubQueryOnly {
      get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Collection of tags added on the query element.
    /// </summary>
    public IEnumerable<string> Tags {
      get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Run throws before it reads either the context or the delta state.
    /// </summary>
    public IDataReader Run(DataContext context, QueryDeltaState stateBefore = null) {
      throw new NotSupportedException();
    }
  }
}
