/*
 * Builds a LibraryVersions table's primary and foreign keys for an EF Core migration by turning
 * column names into the lambda expressions that CreateTableBuilder expects. Column builds x =>
 * x.Name and Columns builds x => new Tuple(x.A, x.B), so TColumns never has to be named in source.
 */
using System;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;

#nullable disable

namespace Cyredor.Compute.Local.Models.Migrations
{
    public partial class initdb
    {
        private static void LibraryVersionsConstraints<TColumns>(CreateTableBuilder<TColumns> table)
        {
            table.PrimaryKey("PK_LibraryVersions", Columns<TColumns>("LibraryVersionId", "ServerId"));
            // Deleting a Libraries row with the same (LibraryId, ServerId) pair also deletes its
            // versions.
            table.ForeignKey(
                name: "FK_LibraryVersions_Libraries_LibraryId_ServerId",
                columns: Columns<TColumns>("LibraryId", "ServerId"),
                principalTable: "Libraries",
                principalColumns: new[] { "LibraryId", "ServerId" },
                onDelete: ReferentialAction.Cascade);
            table.ForeignKey(
                name: "FK_LibraryVersions_RemoteServers_ServerId",
                column: Column<TColumns>("ServerId"),
                principalTable: "RemoteServers",
                principalColumn: "ServerId",
                onDelete: ReferentialAction.Cascade);
        }

        private static Expression<Func<TColumns, object>> Column<TColumns>(string name)
        {
            var x = Expression.Parameter(typeof(TColumns), "x");
            // Expression.Property throws ArgumentException when TColumns has no such property.
            return Expression.Lambda<Func<TColumns, object>>(Expression.Property(x, name), x);
        }

        private static Expression<Func<TColumns, object>> Columns<TColumns>(string first, string second)
        {
            var x = Expression.Parameter(typeof(TColumns), "x");
            var firstProperty = Expression.Property(x, first);
            var secondProperty = Expression.Property(x, second);
            // For two int columns this is {int, int}, selecting the Tuple<int, int>(int, int)
            // constructor.
            var types = new[] { firstProperty.Type, secondProperty.Type };
            var constructor = typeof(Tuple<,>).MakeGenericType(types).GetConstructor(types);
            // EF reads the tuple's two arguments, in order, as the key columns.
            return Expression.Lambda<Func<TColumns, object>>(
                Expression.New(constructor, firstProperty, secondProperty), x);
        }
    }
}
