using System;
using System.Data.SqlClient;
using System.Linq;
using MyORM;
using MySql.Data.MySqlClient;
using Xunit;

namespace Intercom.Tests.MyORM
{
    // Against the MariaDB that tests-in-netns.sh starts (schema 003_MyORM/intelligent.sql); each test reads only its own rows.
    public class MyORMTests
    {
        [Table(Name = "Employees")]
        public class Numbered
        {
            [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int EmployeeID { get; set; }
            [Column(Name = "LastName")] public int Number { get; set; }
        }

        [Table(Name = "Employees")]
        public class Dated
        {
            [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int EmployeeID { get; set; }
            [Column(Name = "LastName", ReadFormat = "yyyyMMdd", WriteFormat = "yyyyMMdd")] public DateTime Day { get; set; }
        }

        public class NoTable { [Column] public int EmployeeID { get; set; } }

        private static T ById<T>(int id) where T : class => Operate.SelectMethod<T>("EmployeeID = " + id).Single();

        [Fact]
        public void DemoListsInsertsUpdatesAndDeletesEmployees()
        {
            var a = new DB_Employees { EmployeeID = 0, FirstName = "张", LastName = "三" };
            var b = new DB_Employees { EmployeeID = 0, FirstName = "张", LastName = "五" };
            Operate.InsertMethod(a);
            Operate.InsertMethod(b);
            Assert.True(a.EmployeeID > 0 && b.EmployeeID > a.EmployeeID);
            Assert.Contains(new OperateWithCon(Operate.con).SelectMethod<DB_Employees>(), e => e.EmployeeID == a.EmployeeID && e.FullName == "三张");

            Operate.UpdateMethod(new DB_Employees { EmployeeID = a.EmployeeID, FirstName = "张", LastName = "李四" });
            Operate.DeleteMethod(new DB_Employees { EmployeeID = b.EmployeeID, FirstName = "张", LastName = "三" });
            var rows = Operate.SelectMethod<DB_Employees>($"EmployeeID in ({a.EmployeeID}, {b.EmployeeID})");
            Assert.Equal("李四张", Assert.Single(rows).FullName);
        }

        [Fact]
        public void NullColumnReadsAsEmptyStringOrDefault()
        {
            var e = new DB_Employees { FirstName = "空" };
            Operate.InsertMethod(e);
            Assert.Equal("", ById<DB_Employees>(e.EmployeeID).LastName);
            Assert.Equal(0, ById<Numbered>(e.EmployeeID).Number);
        }

        [Fact]
        public void FormatAttributeWritesAndParsesTheColumnText()
        {
            var d = new Dated { Day = new DateTime(2024, 3, 5) };
            Operate.InsertMethod(d);
            Assert.Equal("20240305", ById<DB_Employees>(d.EmployeeID).LastName);
            Assert.Equal(d.Day, ById<Dated>(d.EmployeeID).Day);
        }

        [Fact]
        public void ClassWithoutTableSelectsNull()
        {
            Assert.Null(Operate.SelectMethod<NoTable>());
        }

        [Fact]
        public void FailedConnectionThrows()
        {
            var orm = new OperateWithCon("server=127.0.0.1;port=1;database=intelligent;user id=root;password=YOUR_PASSWORD");
            Assert.Throws<MySqlException>(() => orm.SelectMethod<DB_Employees>());
        }

        [Fact]
        public void StoredProcedureHelpersPassEveryFailureOn()
        {
            const string bad = "not a connection string";
            SqlParameter[] none = new SqlParameter[0];
            MySqlParameter[] noParams = new MySqlParameter[0];
            Assert.Throws<ArgumentException>(() => global::MyORM.MySqlHelper.GetTable(bad, 0, 10, "p"));
            Assert.Throws<ArgumentException>(() => global::MyORM.MySqlHelper.GetTable(bad, 0, 10, "p", noParams));
            Assert.Throws<ArgumentException>(() => global::MyORM.MySqlHelper.GetTable(bad, "p"));
            Assert.Throws<ArgumentException>(() => global::MyORM.MySqlHelper.GetTable(bad, "p", noParams));
            Assert.Throws<ArgumentException>(() => global::MyORM.MySqlHelper.RunDemandReturnInt(bad, "p"));
            Assert.Throws<ArgumentException>(() => global::MyORM.MySqlHelper.RunDemandReturnInt(bad, "p", noParams));
            Assert.Throws<ArgumentException>(() => global::MyORM.MySqlHelper.RunDemandReturnString(bad, "p", noParams));
            Assert.Throws<ArgumentException>(() => SqlHelper.RunDemand(bad, "p"));
            Assert.Throws<ArgumentException>(() => SqlHelper.RunDemand(bad, "p", none));
            Assert.Throws<ArgumentException>(() => SqlHelper.GetTable(bad, 0, 10, "p"));
            Assert.Throws<ArgumentException>(() => SqlHelper.GetTable(bad, 0, 10, "p", none));
            Assert.Throws<ArgumentException>(() => SqlHelper.GetTable(bad, "p"));
            Assert.Throws<ArgumentException>(() => SqlHelper.GetTable(bad, "p", none));
            Assert.Throws<ArgumentException>(() => SqlHelper.RunDemandReturnInt(bad, "p"));
            Assert.Throws<ArgumentException>(() => SqlHelper.RunDemandReturnInt(bad, "p", none));
            Assert.Throws<ArgumentException>(() => SqlHelper.RunDemandReturnString(bad, "p", none));
        }
    }
}
