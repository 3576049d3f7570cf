/*
 * Entity Framework context exposing each staging table as a DbSet through which the rest of the
 * program queries and saves rows. Its parameterless constructor looks up the connection string
 * named PWAStaging_Entities in the application config, so that entry must exist and, because the
 * model is not built by Code First, must carry the entity model metadata.
 */
namespace RALDEVEX.PWAStagingDataAccess
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public class PWAStaging_Entities : DbContext
    {
        public PWAStaging_Entities()
            : base("name=PWAStaging_Entities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Reached only if EF tries to build the model by Code First; throwing here turns a
            // missing or plain connection string into an immediate error instead of a model built
            // by convention.
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// These sets only expose tables; changes made through them reach the database only when
        /// SaveChanges is called on this context.
        /// </summary>
        public DbSet<ActualsQueue> ActualsQueues { get; set; }
        public DbSet<BackupDurationTask> BackupDurationTasks { get; set; }
        public DbSet<CodePublishType> CodePublishTypes { get; set; }
        public DbSet<DurationUpdate> DurationUpdates { get; set; }
        public DbSet<PublishQueue> PublishQueues { get; set; }
        public DbSet<ReBaseLineUpdate> ReBaseLineUpdates { get; set; }
        public DbSet<CodeBaseLineType> CodeBaseLineTypes { get; set; }
        public DbSet<SetBaseLine> SetBaseLines { get; set; }
        public DbSet<debNotification> debNotifications { get; set; }
        public DbSet<PWAProcessTemplateUpdate> PWAProcessTemplateUpdates { get; set; }
        public DbSet<PoolPWAMigration> PoolPWAMigrations { get; set; }
        public DbSet<PWAScheduleRUM> PWAScheduleRUMS { get; set; }
        public DbSet<PWAScheduleCEDAR> PWAScheduleCEDARs { get; set; }
        public DbSet<PoolPWASyncQueue> PoolPWASyncQueues { get; set; }
        public DbSet<PWAProcessArchival> PWAProcessArchivals { get; set; }
        public DbSet<POLMigrationQueue> POLMigrationQueues { get; set; }
        public DbSet<POLPublishQueue> POLPublishQueues { get; set; }
    }
}
