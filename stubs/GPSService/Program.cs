// Stands in for the customer's web services, which can't be had here: the GPSService
// (http://SERVER/GPSService/Service1.asmx/) and the registration service
// (http://registration.example/RegistrationService/Customer.asmx/), written from the app's calls.
// Its data is in SQLite (setting Database, by default GPSService.db in the temp folder), created from
// seed.sql when the file doesn't exist yet. Setting Version is the service version GetVersion answers.
// Start: dotnet run --project stubs/GPSService -- --urls http://127.0.0.1:5080
GPSService.Service.Build(args).Run();

namespace GPSService
{
	using System.Security.Cryptography;
	using System.Text;
	using Microsoft.Data.Sqlite;

	public static class Service
	{
		const string Key = "12345678123456781234567812345678";

		public static WebApplication Build(string[] args)
		{
			WebApplication app = WebApplication.CreateBuilder(args).Build();
			string database = app.Configuration["Database"] ?? Path.Combine(Path.GetTempPath(), "GPSService.db");
			string version = app.Configuration["Version"] ?? "1036";
			if (!File.Exists(database))
				Execute(database, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.sql")));

			app.MapPost("/RegistrationService/Customer.asmx/GetTabletSetupEx", async (HttpContext context) =>
			{
				IFormCollection form = await context.Request.ReadFormAsync();
				string[][] rows = Query(database, "select Server, Project, Timeout, Method, Name, Colour, Image, '', '', '', PIN, '', InColour, OutColour, "
					+ "FrontImage, FrontText, Client, ClockingMethod, BreakButtons, VisitorButtons, Sound, DirectionCheck from tablet_setups where CustomerID = $p0", form["ID"].ToString());
				if (rows.Length > 0 && rows[0][0] == "local")
					rows[0][0] = context.Connection.LocalIpAddress + ":" + context.Connection.LocalPort;
				return Answer(rows.Length > 0 ? string.Join(":::", rows[0]) : "");
			});

			app.MapPost("/GPSService/Service1.asmx/{function}IncludeProject", async (string function, HttpContext context) =>
			{
				IFormCollection form = await context.Request.ReadFormAsync();
				string Arg(string name) => Decrypt(form[name].ToString());
				string project = form["nProject"].ToString();
				switch (function)
				{
					case "GetVersion":
						return Answer(Encrypt(";;;" + version + ";;;"));
					case "GetSQLData":
						return Answer(Encrypt(Rows(Query(database, Arg("szSQL")))));
					case "GetAreas":
						return Answer(Encrypt(Rows(Query(database, "select distinct CarerAreasDescription from TEMPLATE_20119 order by 1"))));
					case "GetJobFunctions":
						return Answer(Encrypt(Rows(Query(database, "select GroupDescDescription from TEMPLATE_30002 order by 1"))));
					case "GetClockingInformationEx":
						return Answer(Encrypt(ClockingInformation(database, Arg("ID"), Arg("date"), Arg("dirn"))));
					case "AndroidFixedClockWithClientAndLocation2":
						if (Employee(database, Arg("buttonID")) == null)
							return Answer("Unknown ID " + Arg("buttonID"));
						Query(database, "insert into clockings (WandTime, WandID, ButtonID, Direction, ClientID, Latitude, Longitude, GeoTime, AppID, Project) "
							+ "values ($p0, $p1, $p2, $p3, $p4, $p5, $p6, $p7, $p8, $p9)", Arg("wandtime"), Arg("wandID"), Arg("buttonID"), Arg("direction"),
							Arg("clientid"), Arg("latitude").Trim(), Arg("longitude").Trim(), Arg("geotime"), Arg("appid"), project);
						return Answer("OK");
					case "WindowsCEVisitorData":
					case "WindowsCEVisitorData2":
					case "WindowsCEVisitorData3":
						return Answer(Encrypt(Visitors(database, function)));
					case "WindowsCENewVisitorData":
					case "WindowsCENewVisitorData2":
					case "WindowsCENewVisitorData3":
						Query(database, "insert into visitors (Surname, FirstName, Address1, Address2, Address3, Address4, Address5, Phone, Email, EmpID, Organisation, HS) "
							+ "values ($p0, $p1, '', '', '', '', '', '', '', $p2, $p3, '0')", Arg("surname"), Arg("firstname"), Arg("empid"),
							function == "WindowsCENewVisitorData" ? "" : Arg("organisation"));
						return Answer(Encrypt(Visitors(database, function)));
					case "NewVisitorClocking":
					case "NewVisitorClocking2":
						string hs = function == "NewVisitorClocking2" ? Arg("hs") : "";
						Query(database, "insert into visitor_clockings (Time, VisitorID, Term, Direction, EmpID, Latitude, Longitude, GeoTime, HS, Project) "
							+ "values ($p0, $p1, $p2, $p3, $p4, $p5, $p6, $p7, $p8, $p9)", Arg("time"), Arg("visitorid"), Arg("term"), Arg("direction"),
							Arg("empid"), Arg("latitude").Trim(), Arg("longitude").Trim(), Arg("geotime"), hs, project);
						if (hs != "")
							Query(database, "update visitors set HS = $p0 where VisitorID = $p1", hs, Arg("visitorid"));
						return Answer("OK");
					default:
						return Results.NotFound();
				}
			});
			return app;
		}

		// The visitors as visitorpage reads them: 12 columns, 13 with the organisation (2), 14 with H&S (3).
		static string Visitors(string database, string function)
		{
			int columns = function.EndsWith("3") ? 14 : function.EndsWith("2") ? 13 : 12;
			string[][] rows = Query(database, "select v.Surname || ', ' || v.FirstName, v.VisitorID, v.Address1, v.Address2, v.Address3, v.Address4, v.Address5, "
				+ "v.Phone, v.Email, e.CARERSPhone, e.CARERSFirstName || ' ' || e.CARERSSurname, v.EmpID, v.Organisation, v.HS "
				+ "from visitors v left join template_1006 e on e.DOC_ID = v.EmpID order by v.Surname, v.FirstName");
			return Rows(rows.Select(row => row.Take(columns).ToArray()).ToArray());
		}

		// ";;;MESSAGE;;;FLAG;;;": FLAG "no" when the direction follows the employee's last clocking.
		static string ClockingInformation(string database, string id, string date, string direction)
		{
			string[] employee = Employee(database, id);
			if (employee == null)
				return ";;;ID " + id + " is not recognised;;;yes;;;";
			string name = employee[1] + " " + employee[0];
			string last = Query(database, "select Direction from clockings where ButtonID = $p0 order by ID desc limit 1", id).FirstOrDefault()?[0];
			string[] follows = direction switch
			{
				"In" => new[] { null, "Out" },
				"Arrived" => new[] { "Departed" },
				_ => new[] { "In", "Arrived" }
			};
			if (follows.Contains(last))
				return ";;;Please Confirm: " + name + " is clocking " + direction + " at " + date + ";;;no;;;";
			string state = last switch
			{
				"In" or "Arrived" => "is already clocked in",
				"Out" => "is already clocked out",
				"Departed" => "is out on a break",
				_ => "has not clocked in"
			};
			return ";;;Warning: " + name + " " + state + ";;;yes;;;";
		}

		static string[] Employee(string database, string onlineId) =>
			Query(database, "select CARERSSurname, CARERSFirstName from template_1006 where CARERSOnlineID = $p0 and CARERSOnlineID <> ''", onlineId).FirstOrDefault();

		static IResult Answer(string payload) => Results.Text(";;;" + payload + ";;;");

		static string Rows(string[][] rows) => string.Concat(rows.Select(row => string.Join(":::", row) + ";;;"));

		static void Execute(string database, string sql)
		{
			using var connection = new SqliteConnection("Data Source=" + database);
			connection.Open();
			using SqliteCommand command = connection.CreateCommand();
			command.CommandText = sql;
			command.ExecuteNonQuery();
		}

		static string[][] Query(string database, string sql, params string[] parameters)
		{
			using var connection = new SqliteConnection("Data Source=" + database);
			connection.Open();
			using SqliteCommand command = connection.CreateCommand();
			command.CommandText = sql;
			for (int i = 0; i < parameters.Length; i++)
				command.Parameters.AddWithValue("$p" + i, parameters[i]);
			using SqliteDataReader reader = command.ExecuteReader();
			var rows = new List<string[]>();
			while (reader.Read())
				rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? "" : Convert.ToString(reader.GetValue(i))).ToArray());
			return rows.ToArray();
		}

		// The app's parameters: AES-256-ECB with zero padding, upper-case hex, one byte a character.
		static string Decrypt(string hex)
		{
			if (hex == "")
				return "";
			using Aes aes = Aes.Create();
			aes.Key = Encoding.UTF8.GetBytes(Key);
			byte[] plain = aes.DecryptEcb(Convert.FromHexString(hex), PaddingMode.Zeros);
			return Encoding.Latin1.GetString(plain).TrimEnd('\0');
		}

		// Answers the app decrypts: the same cipher over the UTF-8 text.
		static string Encrypt(string text)
		{
			using Aes aes = Aes.Create();
			aes.Key = Encoding.UTF8.GetBytes(Key);
			return Convert.ToHexString(aes.EncryptEcb(Encoding.UTF8.GetBytes(text), PaddingMode.Zeros));
		}
	}
}
