namespace Sage.Data.Exchange.Model
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Gets and sets the configuration of an adapter as JSON
    /// </summary>
    public interface IJsonAdapterConfigurationProvider
    {
        string GetConfig(IAdapter adapter);

        void SetConfig(IAdapter adapter, string configJson);
    }

    /// <summary>
    /// Marks the <see cref="IJsonAdapterConfigurationProvider"/> of an adapter type
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class JsonConfiguresAdapterAttribute : Attribute
    {
        public JsonConfiguresAdapterAttribute(Type adapterType)
        {
            AdapterType = adapterType;
        }

        public Type AdapterType { get; }
    }

    public interface IFileResourceServiceWithDownload
    {
        Task DownloadArtefactAsync(IDataset dataset, ArtefactResourceSpecification specification, string targetPath);
    }

    /// <summary>
    /// Names an artefact (e.g. a receipt image) kept in cloud storage
    /// </summary>
    public class ArtefactResourceSpecification
    {
        public ArtefactResourceSpecification(string linkType, string code, string type, DateTime created, string reference, string extension)
        {
            LinkType = linkType;
            Code = code;
            Type = type;
            Created = created;
            Reference = reference;
            Extension = extension;
        }

        public string LinkType { get; }

        public string Code { get; }

        public string Type { get; }

        public DateTime Created { get; }

        public string Reference { get; }

        public string Extension { get; }

        public string GenerateFileName()
        {
            string name = string.Join("_", LinkType, Code, Type, Created.ToString("yyyyMMddHHmmss"), Reference);
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '-');
            }

            return name + "." + Extension;
        }
    }

    /// <summary>
    /// An engine; its operations are its public methods marked with <see cref="Engine.EngineOperationAttribute"/>
    /// </summary>
    public interface IEngine
    {
    }

    /// <summary>
    /// An error that carries an application code for the log
    /// </summary>
    public class ApplicationCodeException : Exception
    {
        public ApplicationCodeException(string message, string applicationCode = null, Exception innerException = null)
            : base(message, innerException)
        {
            ApplicationCode = applicationCode;
        }

        public string ApplicationCode { get; }
    }

    public class RequiresResetException : ApplicationCodeException
    {
        public RequiresResetException()
            : base("The data set must be reset.", "RequiresReset")
        {
        }
    }

    public class DataIsFromLaterVersionException : ApplicationCodeException
    {
        public DataIsFromLaterVersionException()
            : base("The data is from a later version.", "DataIsFromLaterVersion")
        {
        }
    }
}
