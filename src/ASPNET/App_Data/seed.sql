-- A head office and two stores; a head-office user (hq), a store user (store) and a user without the menu right (guest).
insert into dbo.POS_storedat values ('HQ01', '總公司'), ('S001', '台北店'), ('S002', '台中店');
insert into dbo.SYS_USERDAT values ('hq', '王總部', null, 'HQ01'), ('store', '李店長', 'S001', 'HQ01'), ('guest', '陳訪客', null, 'HQ01');
insert into dbo.SYS_USERMENU values ('hq', 'HQ_PostDoc'), ('store', 'HQ_PostDoc');
insert into dbo.POS_POSTDOC (UID, NO_STORE, SUBJECT, DESCRIPTIONHTML, FILES, MESGLEVEL, MESGTIME, CREATE_ID, CREATE_DT) values
  ('seed-1', 'HQ01', '年終盤點通知', '請各店於月底前完成盤點。', '{"tbFILES1":"盤點表.xlsx","tbFILES2":"","tbFILES3":"","tbFILES4":"","tbFILES5":""}', 'H', 30, '王總部', date_trunc('month', now()) + interval '9 hours'),
  ('seed-2', 'S001', '冷氣保養', '本週五冷氣保養。', '', 'L', 7, '李店長', date_trunc('month', now()) + interval '10 hours'),
  ('seed-3', 'HQ01', '去年的公告', '已過期。', '', 'L', 7, '王總部', now() - interval '1 year');
update dbo.POS_POSTDOC set BEG_DATE = to_char(CREATE_DT, 'YYYYMMDD'), END_DATE = to_char(CREATE_DT + MESGTIME * interval '1 day', 'YYYYMMDD');
