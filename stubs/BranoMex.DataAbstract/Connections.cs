// Stand-in for the data layer's connections (BranoMex.DataAbstract, .Server): connection definitions,
// an ADO.NET connection with transactions, and a pool that blocks while all its connections are in use.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;
using BranoMex.DataAbstract.Server;

namespace BranoMex.DataAbstract
{
    /// <summary>An open ADO.NET connection (of the definition's provider) and its current transaction.</summary>
    public class AdoConnection : IAbstractConnection
    {
        readonly IDbConnection fConnection;
        IDbTransaction fTransaction;

        public AdoConnection(ConnectionDefinition aDefinition)
        {
            fConnection = DbProviderFactories.GetFactory(aDefinition.ProviderName).CreateConnection();
            fConnection.ConnectionString = aDefinition.ConnectionString;
            fConnection.Open();
        }

        public void BeginTransaction()
        {
            fTransaction = fConnection.BeginTransaction();
        }

        public void CommitTransaction()
        {
            fTransaction.Commit();
            fTransaction = null;
        }

        /// <summary>Rolls back the open transaction; does nothing when none is open.</summary>
        public void RollbackTransaction()
        {
            fTransaction?.Rollback();
            fTransaction = null;
        }

        public IDbCommand NewCommand(string aSql)
        {
            IDbCommand command = fConnection.CreateCommand();
            command.CommandText = aSql;
            command.Transaction = fTransaction;
            return command;
        }

        public void Dispose()
        {
            fTransaction?.Dispose();
            fConnection.Dispose();
        }
    }
}

namespace BranoMex.DataAbstract.Server
{
    public interface IAbstractConnection : IDisposable
    {
        void BeginTransaction();
        void CommitTransaction();
        void RollbackTransaction();
        /// <summary>A command on this connection, in its current transaction.</summary>
        IDbCommand NewCommand(string aSql);
    }

    public class ConnectionDefinition
    {
        public ConnectionDefinition(string aName, string aConnectionString, string aProviderName)
        {
            Name = aName;
            ConnectionString = aConnectionString;
            ProviderName = aProviderName;
        }

        public string Name { get; }
        public string ConnectionString { get; }
        /// <summary>The ADO.NET provider's invariant name.</summary>
        public string ProviderName { get; }
        public bool Default { get; set; }
    }

    /// <summary>Pools the connections of the default definition, at most MaxPoolSize at a time.</summary>
    public class ConnectionManager
    {
        readonly Stack<IAbstractConnection> fIdle = new Stack<IAbstractConnection>();
        int fInUse;

        public int MaxPoolSize { get; set; } = 10;

        public List<ConnectionDefinition> ConnectionDefinitions { get; } = new List<ConnectionDefinition>();

        public string DefaultConnectionName
        {
            get { return ConnectionDefinitions.Find(definition => definition.Default)?.Name; }
        }

        /// <summary>An idle or new connection; waits while MaxPoolSize connections are in use.</summary>
        public IAbstractConnection AcquireConnection()
        {
            lock (fIdle)
            {
                while (fInUse >= MaxPoolSize)
                    Monitor.Wait(fIdle);
                fInUse++;
                if (fIdle.Count > 0)
                    return fIdle.Pop();
            }
            try
            {
                ConnectionDefinition definition = ConnectionDefinitions.Find(item => item.Default);
                if (definition == null)
                    throw new InvalidOperationException("No default connection definition");
                return new AdoConnection(definition);
            }
            catch (Exception)
            {
                ReleaseConnection(null, false);
                throw;
            }
        }

        public void ReleaseConnection(IAbstractConnection aConnection)
        {
            ReleaseConnection(aConnection, true);
        }

        /// <param name="aKeep">false closes the connection instead of returning it to the pool.</param>
        public void ReleaseConnection(IAbstractConnection aConnection, bool aKeep)
        {
            lock (fIdle)
            {
                fInUse--;
                if (aKeep && aConnection != null)
                    fIdle.Push(aConnection);
                else
                    aConnection?.Dispose();
                Monitor.PulseAll(fIdle);
            }
        }

        /// <summary>Closes the idle connections.</summary>
        public void ClearPool()
        {
            lock (fIdle)
            {
                while (fIdle.Count > 0)
                    fIdle.Pop().Dispose();
            }
        }
    }
}
